/*
 * Adds this component's parallax modules to the scene's parallax manager while enabled, and takes
 * them out again on disable.
 */
using System.Collections.Generic;
using UnityEngine;

public class AddParallaxModuleOnEnable : MonoBehaviour
{
    public List<ParallaxManager.ParallaxModule> _parallaxModules = new List<ParallaxManager.ParallaxModule>();

    private void OnEnable()
    {
        if (GameUtil.ParallaxManager)
        {
            for (int i = 0; i < _parallaxModules.Count; i++)
            {
                GameUtil.ParallaxManager._parallaxModules.Add(_parallaxModules[i]);
            }
        }
        else
        {
            Debug.LogError("AddParallaxModuleOnEnable failed to add modules as no Parallax Manager was found.", gameObject);
            // Without a manager nothing is added and the component switches itself off.
            enabled = false;
        }
    }

    private void OnDisable()
    {
        if (GameUtil.ParallaxManager)
        {
            for (int i = 0; i < _parallaxModules.Count; i++)
            {
                // Remove drops the first equal entry for each module, so each enable is balanced
                // by exactly one removal per module.
                GameUtil.ParallaxManager._parallaxModules.Remove(_parallaxModules[i]);
            }
        }
    }
}
