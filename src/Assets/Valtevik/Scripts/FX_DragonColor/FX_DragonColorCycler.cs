using UnityEngine;

public class FX_DragonColorCycler : FX_ColorCycler
{
	public FX_DragonVFXController _vfxController;
	public bool _useMasterController;
	private static FX_DragonColorCycler _masterController; // this is used to avoid someone having to plug in the VFXController a million times

	void Awake()
    {
		// The first instance without _useMasterController becomes the shared master.
		if(!_useMasterController && _masterController == null)
        {
			_masterController = this;
		}
    }

    protected override void Update()
	{
		base.Update();
	}

	public override Color getInterpolatedColor()
	{
		if (_useMasterController)
		{
			// Followers copy the master's color, so they need no _vfxController.
			return _masterController.getInterpolatedColor();
		}

		// Fades the cycled color by glow level: 0 gives clear and 1 gives the full color.
		return Color.Lerp(Color.clear, base.getInterpolatedColor(), _vfxController._glowLevel);
	}
}
