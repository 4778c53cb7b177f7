/*
 * Holds one depth layer's settings for the layer manager's render loop. The manager keeps these in
 * a list sorted by _startingZ and reads the flags to decide clipping, reflection, inside, light
 * and LUT handling for the layer. The two LUT textures are blended by the manager's LutGenerator
 * at an intensity read from the curve.
 */
using System;
using UnityEngine;

public partial class CameraLutLayerManager {
	[Serializable]
	public class CameraLutDefine {
		[HideInInspector]
		public uint renderingLayerMask;
		public int renderingLayerMaskId;

		public Material _reflectionMaterialInstance;
		public Material _blitMaterialInstance;
		public Material _blitInsideMaterialInstance;
		public Material _blitPseudoInsideMaterialInstance;

		public LutLayerType _lutLayerType;

		/// <summary>
		/// Sort key for the manager's list and start of this layer's Z band; with entries at 0 and
		/// 10, the entry at 0 covers Z 0 to 9.9999, and the last entry covers 1000 units past its
		/// own start.
		/// </summary>
		public float _startingZ;
		public bool _debugDisable;
		public bool _disableOnLowGraphics;
		public bool _hasLights;
		public bool _hasLightOcclusion;
		[Tooltip("Should be set to true anytime a character can go there and needs light")]
		public bool _isCharacterLightLayer;
		public bool _debugLight;
		public bool _disableViewportClipping;
		public bool _isMoving;
		public ReflectionLayerType _reflectionLayerType;
		public bool _canReflect;
		public bool _cuttingReflection;
		public bool _hasInside;
		public bool _needInside;
		public bool _applyLightToPseudoInside;
		
		public bool _reflectionOnly;
		public bool _invisibleReflection;
		public bool _drawWaterline;
		public bool _occludeSun;
		public bool _specialVolumeLightCast;


		[Tooltip("In normalized screen value")]
		public float _reflectionBuffer = 0.01f;

		public float _parallaxScale = 1f;
		public float _waterNoiseModifer = 1f;

		public Transform _source;

		[NonSerialized]
		public CameraReflectionPivotPoint _reflectionPivot;

		[SerializeField]
		private Texture2D _lut1;

		[SerializeField]
		private Texture2D _lut2;

		[SerializeField]
		private AnimationCurve _curve;

		public AnimationCurve curve {
			get {
				return _curve;
			}
			set {
				_curve = value;
			}
		}

		/// <summary>
		/// The manager compares these with the generator's stored hashes and rebuilds the blended
		/// LUT only when either differs; _lut1 must be assigned when this is read.
		/// </summary>
		public int lut1Hash {
			get { return _lut1.GetHashCode(); }
		}
		public int lut2Hash {
			get { return _lut2.GetHashCode(); }
		}

		public Texture2D lut1 {
			get {
				return _lut1;
			}
			set {
				_lut1 = value;
			}
		}
		public Texture2D lut2 {
			get {
				return _lut2;
			}
			set {
				_lut2 = value;
			}
		}
	}
}
