/*
 * Social settings for each mood band: talk and hug actions, found by their first matching state,
 * plus a fallback hug refusal query.
 */
using System.Collections.Generic;

[System.Serializable]
public class SocialData
{
    public SocialData()
    { }

    public List<TalkMoodAction> _talks = new List<TalkMoodAction>();
    public List<HugMoodAction> _hugs = new List<HugMoodAction>();
    public string _defaultHugRefuseConversation = "Hug Refuse";
}
