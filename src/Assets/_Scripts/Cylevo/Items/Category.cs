using UnityEngine;

// A category of items, quests or outfits, shown in the menus with its icons and name.
[CreateAssetMenu(fileName = "Category", menuName = "Cylevo/Category")]
public class Category : ScriptableObject
{
    public Sprite icon;
    public Sprite hoveredIcon;
    [LocalizedTextArea(20)]
    public string displayNameLOC;
    [LocalizedTextArea(80)]
    public string description;
}
