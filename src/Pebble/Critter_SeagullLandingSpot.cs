/*
 * Registers the spot with the seagull landing points while it is enabled, and flattens its z to 0
 * on enable.
 */
using UnityEngine;

public class Critter_SeagullLandingSpot : MonoBehaviour 
{
	public bool _isOccupied;

	void OnEnable ()
	{
		GameUtil.CritterSystems._seagullLandingPoints._landingPoints.Add(this); 

		Vector3 npos = this.transform.position;
		npos.z = 0f;
		this.transform.position = npos;
	}

	private void OnDisable()
	{
		if (GameUtil.CritterSystems != null)
		{
			GameUtil.CritterSystems._seagullLandingPoints._landingPoints.Remove(this);	
		}
	}
}
