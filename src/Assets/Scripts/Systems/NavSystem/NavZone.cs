using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class NavZone : MonoBehaviour
{
	public SceneField _zoneScene;
	public Collider2D _associatedBlockerZone;

	// required flags to pass through boat blocker
	public GameFlag _passBlockerFlag;
	public GameFlag _additionalBlockerFlag;
	

	/// <summary>
	/// Passable only if each flag that is not NONE is held; NONE means that check is not required.
	/// </summary>
	public bool CanBePassed()
	{
		// required flags to pass through boat blocker
		if (_passBlockerFlag != GameFlag.NONE && !GameFlagManager.GetInstance().HasFlag(_passBlockerFlag))
		{
			return false;
		}

		if (_additionalBlockerFlag != GameFlag.NONE && !GameFlagManager.GetInstance().HasFlag(_additionalBlockerFlag))
		{
			return false;
		}

        return true;
    }
}
