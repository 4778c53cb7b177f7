/*
 * Component whose camera pre-render hook has an empty body, so it has no effect.
 */
using UnityEngine;

public class RenderGameBeforeUI : MonoBehaviour
{
    void OnPreRender()
    {
    }
}
