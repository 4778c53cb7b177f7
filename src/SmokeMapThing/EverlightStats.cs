/*
 * Eases two radii toward goal values set through the resize methods; SpiritHologram reads the
 * eased cylevo radius each frame.
 */
using UnityEngine;

public class EverlightStats : MonoBehaviour
{
    [SerializeField]
    private float _denizenRadiusGoal    = 12;
    [SerializeField]
    private float _cylevoRadiusGoal       = 22;

    private float _denizenRadiusRaw;
    private float _cylevoRadiusRaw;

    public BalanceDataProperty _resizeRate;

    public float DenizenRadius
    {
        get
        {
            return _denizenRadiusRaw;
        }
    }

    public float CylevoRadius
    {
        get
        {
            return _cylevoRadiusRaw;
        }
    }


	// Update is called once per frame
	void Update () {
        // The factor 1 - rate^deltaTime keeps easing frame-rate independent, since each second the
        // gap shrinks to rate times itself; e.g. rate 0.1 and a 0.5 s frame give 1 - 0.316 ≈ 0.68.
        // Raw values start at zero.
        _denizenRadiusRaw   = Mathf.Lerp(_denizenRadiusRaw, _denizenRadiusGoal, 1-Mathf.Pow(_resizeRate, Time.deltaTime));
        _cylevoRadiusRaw      = Mathf.Lerp(_cylevoRadiusRaw, _cylevoRadiusGoal, 1-Mathf.Pow(_resizeRate, Time.deltaTime));
    }


    public void ResizeDenizenRadius(float radius)
    {
        _denizenRadiusGoal  = radius;
    }

    public void ResizeCylevoRadius(float radius)
    {
        _cylevoRadiusGoal     = radius;
    }

    public Transform _carriedObject;
}
