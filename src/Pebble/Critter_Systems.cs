/*
 * Holds the scene's seagull landing point registry for other components.
 */
using UnityEngine;

public class Critter_Systems : MonoBehaviour 
{
	public Critter_SeagullLandingPoints _seagullLandingPoints;
}
