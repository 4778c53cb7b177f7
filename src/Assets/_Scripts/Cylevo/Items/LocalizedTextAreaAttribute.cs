using UnityEngine;

// Inspector text area of a localized text, with its maximum length: no effect while playing.
public class LocalizedTextAreaAttribute : PropertyAttribute
{
    public readonly int maxLength;

    public LocalizedTextAreaAttribute(int maxLength)
    {
        this.maxLength = maxLength;
    }
}

// Inspector warning when a localized text is left empty: no effect while playing.
public class NecessaryStringAttribute : PropertyAttribute
{
}
