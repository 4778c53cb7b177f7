using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class FX_FastTravelVFXController : MonoBehaviour
{
    private GameObject _sealSprite;
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void StartFastTravel()
    {
    }
}
