/*
 * Asks the shared ZoneTextManager to show this title card whenever any 2D collider enters the
 * trigger. There is no filtering on the other collider.
 */
using UnityEngine;

public class ShowTitleTextOnTriggerEnter : MonoBehaviour
{
    public ZoneTextManager.TitleTextType _titleTextType;
    public string _titleTextLocKey;
    public string _subtitleTextLocKey;
    public string _optionalTextLocKey;

    private void OnTriggerEnter2D(Collider2D other)
    {
        GameUtil.ZoneTextManager.ShowText(_titleTextType, _titleTextLocKey, _subtitleTextLocKey, _optionalTextLocKey);
    }
}
