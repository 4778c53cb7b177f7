using UnityEngine;

public class CollisionSwitch : BaseSwitch
{
	public bool _canOnlyTurnOn = false;
	public LayerType[] _allowedCollisionLayers;

	private Collider2D[] _colliders;
	void Awake()
	{
		// Cached for the touch check in Update.
		_colliders = GetComponents<Collider2D>();
	}

	void OnCollisionEnter2D(Collision2D coll)
	{
		TryToggleSwitch (coll.collider);
	}
	
	void OnTriggerEnter2D(Collider2D other)
	{
		TryToggleSwitch (other);
	}
		
	private bool _wasJustToggled;

	/// <summary>
	/// Tries to toggle switch. Virtual so to can be overrided by special collision switches that can't turn on under some conditions e.g.
	/// </summary>
	protected virtual void TryToggleSwitch(Collider2D collider)
	{
		// After one toggle, further contacts are ignored until no collider of this switch touches
		// an allowed layer.
		if (!_wasJustToggled)
		{
			// An empty layer list lets any layer toggle the switch.
			bool canTurnOn = _allowedCollisionLayers.Length == 0? true : false;
			
			for (int i=0; i<_allowedCollisionLayers.Length; i++)
			{
				if ((int)_allowedCollisionLayers[i] == collider.gameObject.layer)
				{
					canTurnOn = true;
					break;
				}
			}
			
            //Check if can turn on
            if (canTurnOn == true)
            {
                if (isActive == false)
                {
                    //Turn on
                    ToggleSwitch(true);
                }
                else
                {
                    if (_canOnlyTurnOn == false)
                    {
                        //Turn off
                        ToggleSwitch(false);
                    }
                }

				//Avoid multiple colliders turning on and off constantly for 1 frame
				_wasJustToggled = true;
            }
		}

	}
	/// <summary>
	/// The guard is cleared only in a frame with no allowed contact, so a body resting on the
	/// switch toggles it once.
	/// </summary>
	void Update()
	{
		if (_wasJustToggled)
		{
			_wasJustToggled = false;

			// Built with +=, which matches a bitwise OR only when each layer is listed once.
			int layerMask = 0;
			foreach (var item in _allowedCollisionLayers)
			{
				layerMask += 1 << (int)item;
			}

			foreach (var col in _colliders)
			{
				if (col.IsTouchingLayers(layerMask))
				{
					_wasJustToggled = true;
					break;
				}
			}
		}
	}
}
