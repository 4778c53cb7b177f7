/*
 * Asset holding a plain list of localized strings, created from the asset menu.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Localization/LocalizedTextsDB")]
public class LocalizedTextsDatabase : ScriptableObject
{
    public List<LocalizedString> Texts = new List<LocalizedString>();

}
