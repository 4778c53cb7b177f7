/*
 * Scrolls a texture on a renderer by writing its tiling and a time-driven offset into the
 * texture's _ST property through a property block every frame.
 */
using UnityEngine;

public class FX_ScrollingMaterialController : MonoBehaviour
{
	MaterialPropertyBlock _matPropBlock;
	Renderer _ren;

	public string scrollingTextureName;
	public Vector2 _tiling, _offset;
	int _texST_PropId;

	public Vector2 _scrolling;
	int _scrollVecPropId;



	void Start()
	{
		_matPropBlock = new MaterialPropertyBlock();
		_ren = GetComponent<Renderer>();
		_texST_PropId = Shader.PropertyToID( "_" + scrollingTextureName + "_ST" );

		UpdateMaterialProperties();
	}

	void Update()
	{
		UpdateMaterialProperties();
	}

	private void UpdateMaterialProperties()
	{
		_ren.GetPropertyBlock( _matPropBlock );

		// % binds before +, so only the scroll term wraps: at time 5 with speed 0.3, 1.5 % 1 =
		// 0.5.
		_matPropBlock.SetVector( _texST_PropId, new Vector4( _tiling.x, _tiling.y, _offset.x + Time.time * _scrolling.x % 1, _offset.y + Time.time * _scrolling.y % 1 ) );

		_ren.SetPropertyBlock( _matPropBlock );
	}
}
