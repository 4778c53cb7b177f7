/*
 * A knowledge asset holding only localized text. Discovering it raises no knowledge-specific
 * event.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New knowledge", menuName = "Cylevo/Knowledge/SimpleKnowledge", order = 1)]
public class SimpleKnowledge : Knowledge
{
    #region Editor variables
    [TextArea, HideInInspector]
    public string _text;
    [LocalizedTextArea(50)]
    public LocalizedString _textLOC;
    #endregion

    protected override void FireSpecificGameEvent() { }
}
