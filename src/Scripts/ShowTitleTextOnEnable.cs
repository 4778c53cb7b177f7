/*
 * Each time this is enabled, asks the shared ZoneTextManager to show a title card of
 * _titleTextType with these keys. The manager may decline if a card is already showing.
 */
using UnityEngine;

public class ShowTitleTextOnEnable : MonoBehaviour
{
    public ZoneTextManager.TitleTextType _titleTextType;
    public string _titleTextLocKey;
    public string _subtitleTextLocKey;
    public string _optionalTextLocKey;

    // Activate the title text
    private void OnEnable()
    {
        GameUtil.ZoneTextManager.ShowText(_titleTextType, _titleTextLocKey, _subtitleTextLocKey, _optionalTextLocKey);
    }
}
