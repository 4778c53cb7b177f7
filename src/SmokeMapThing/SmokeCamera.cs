/*
 * Fits its camera's orthographic size to half the height scale of the nearest SmokeRenderZone, so
 * the capture covers that zone's vertical extent.
 */
using UnityEngine;

public class SmokeCamera : MonoBehaviour
{
    public Camera _gameCamera;

    Camera _camera;
    public RenderTexture _smokeMap;
    float _depth;


    private void Awake()
    {
        _camera                 = GetComponent<Camera>();
        _depth                  = _camera.depth;
        _camera.orthographicSize=GetComponentInParent<SmokeRenderZone>().transform.localScale.y / 2f;
    }


    void OnPostRender()
    {
        
    }



	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
