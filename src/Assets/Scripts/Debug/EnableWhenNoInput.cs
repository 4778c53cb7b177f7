using UnityEngine;
using Rewired;

public class EnableWhenNoInput : MonoBehaviour {

	public GameObject _target;
	public float _requiredInactiveTime = 60;
	private float _lastInactiveTime;
	// Use this for initialization
	void OnEnable () {
		// realtimeSinceStartup ignores Time.timeScale, so idle time keeps counting while the game
		// is paused.
		_lastInactiveTime = Time.realtimeSinceStartup;
	}
	
	// Update is called once per frame
	protected virtual void Update () {
		// Any stick movement or button press restarts the idle count.
		if(GameUtil.MainPlayerController.GetNormalizedDirection (InputType.HORIZONTAL, InputType.VERTICAL) != Vector2.zero || GameUtil.MainPlayerAnyButtonPressed())
		{
			_lastInactiveTime = Time.realtimeSinceStartup;
		}

		if(!_target.activeSelf)
		{
			if( Time.realtimeSinceStartup - _lastInactiveTime > _requiredInactiveTime )
			{
                // Time.timeScale depends on whether or not the game is paused
				PauseScreen.GetInstance().ResumeGame();
                // Resuming happens before the target is shown. While the target is active, no
                // further checks run.
                _target.SetActive(true);
			}
		}
	}
}
