using System;

// A localized text shown only while its condition holds.
[Serializable]
public class ConditionalLocString
{
    public EventCondition condition = new EventCondition();
    [LocalizedTextArea(50)]
    public string locString;
}
