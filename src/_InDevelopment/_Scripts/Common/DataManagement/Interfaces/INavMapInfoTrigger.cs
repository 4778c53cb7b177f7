/*
 * Map info trigger contract: provides map info, visibility checks, snapping to a transform,
 * selection and idle-time display rules, and saved links.
 */
using System.Collections.Generic;
using UnityEngine;

public interface INavMapInfoTrigger
{
	MapInfo GetMapInfo();

	bool HasVisibility(NavVisibility visibility);

	bool IsSnapping();

	Transform GetSnapTransform();

	void ToggleSelectedGameObject(bool isOn);

	void Select();

	bool CanShow();

	float GetRequiredIdleTime();

	/// <summary>
	/// Returns an IEnumerator rather than an IEnumerable, so each call hands back a single pass
	/// over the links.
	/// </summary>
	IEnumerator<SavedMapInfoLink> GetMapInfoLinks();
}
