using UnityEngine;

// The rain of the post-process view: the storm's extra rain particle systems and objects start and stop with the storm.
public class FX_RainController : MonoBehaviour
{
    public ParticleSystem[] _extraStormRain = new ParticleSystem[0];
    public GameObject[] _extraStormObjects = new GameObject[0];

    public void StartExtraStormRain()
    {
        SetStorm(true);
    }

    public void StopExtraStormRain()
    {
        SetStorm(false);
    }

    void SetStorm(bool storming)
    {
        foreach (ParticleSystem rain in _extraStormRain)
        {
            if (rain == null)
            {
                continue;
            }
            if (storming)
            {
                rain.Play();
            }
            else
            {
                rain.Stop();
            }
        }
        foreach (GameObject stormObject in _extraStormObjects)
        {
            if (stormObject != null)
            {
                stormObject.SetActive(storming);
            }
        }
    }
}
