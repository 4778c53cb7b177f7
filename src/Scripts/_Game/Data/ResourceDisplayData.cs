/// <summary>
/// Asset that pairs a sprite with a localized display name, created from the editor's asset menu.
/// </summary>
[UnityEngine.CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Map/ResourceDisplayData", order = 1)]
public class ResourceDisplayData : UnityEngine.ScriptableObject
{
    public UnityEngine.Sprite sprite;
    public LocalizedString displayName;
}
