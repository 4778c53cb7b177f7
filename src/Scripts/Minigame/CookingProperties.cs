/*
 * Data asset listing an item's cooking properties; the first entry is the one GetFilterProperty
 * reports.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "CookingProperties", menuName = "Cylevo/Minigame/CookingProperties")]
public class CookingProperties : ScriptableObject
{
	public List<CookingProperty> properties;

	private static CookingProperties empty;
	public static CookingProperties Empty
	{
		get
		{
			// Built lazily once and shared, holding only NOTHING.
			if (empty == null)
			{
				empty = new CookingProperties();
				empty.properties = new List<CookingProperty>() { CookingProperty.NOTHING };
			}
			return empty;
		}
	}

	public CookingProperty GetFilterProperty()
	{
		return properties[0];
	}
}
