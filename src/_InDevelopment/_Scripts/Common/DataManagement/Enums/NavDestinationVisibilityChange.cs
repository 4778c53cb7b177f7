/*
 * Serializable, inspector-editable entry naming a destination scene, the nav visibility to apply,
 * and whether to skip firing an event.
 */
using System;
using UnityEngine;

[Serializable]
public struct NavDestinationVisibilityChange
{
	[Tooltip("Link the actual scene of the destination")]
	public SceneField _destination;

	public NavVisibility _visibility;

	public bool _doNotFireEvent;
}
