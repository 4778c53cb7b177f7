/*
 * Gives this tk2d sprite its own copy of a template material, carrying over the sprite's current
 * texture, and destroys that copy with the object.
 */
using UnityEngine;

public class MaterialSwap_tk2d : MonoBehaviour
{
    public Material _mat;

    Material _matInstance;

	// Use this for initialization
	void Start ()
    {
        _matInstance                                    = GetMatInstance();

        GetComponent<tk2dSprite>().SetMaterialSwappable(true);

        if (GetComponent<Renderer>().sharedMaterial != _matInstance)
        {
            _matInstance.mainTexture        = GetComponent<Renderer>().sharedMaterial.mainTexture;
            GetComponent<Renderer>().sharedMaterial = _matInstance;
        }
    }

    void Update()
    {
    }

    void OnDestroy()
    {
        if (_matInstance != null)
            Destroy(_matInstance);
    }

    /// <summary>
    /// Creates the copy on first call, so scripts calling this before Start get the same instance
    /// Start installs.
    /// </summary>
    public Material GetMatInstance()
    {
        if (_matInstance == null)
            _matInstance                    = Instantiate(_mat);
        return _matInstance;
    }
}
