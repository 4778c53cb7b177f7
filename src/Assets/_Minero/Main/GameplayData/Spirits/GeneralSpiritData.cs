/*
 * Holds the general section of a spirit's data: identity, scenes, conversation query strings, and
 * a portrait and name with conditional overrides. The two getters test their conditions in list
 * order, return the first match, and otherwise fall back to the default.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

[System.Serializable]
public class GeneralSpiritData
{
    [System.Serializable]
    public class ConditionalPortrait
    {
        public EventCondition condition;
        public Sprite portraitIcon;
    }

    [System.Serializable]
    public class ConditionalName
    {
        public EventCondition condition;
        public LocalizedString locName;

    }

    public Sprite _portraitIcon
    {
        get
        {
            foreach (var pair in this._conditionalPortraits)
            {
                if (pair.condition.Evaluate())
                {
                    return pair.portraitIcon;
                }
            }
            return this._defaultPortraitIcon;
        }
    }

    public string _name
    {
        get
        {
            foreach (var pair in this._conditionalNames)
            {
                if (pair.condition.Evaluate())
                {
                    // Returning a LocalizedString here relies on its conversion to string.
                    return pair.locName;
                }
            }
            return this._localizedDefaultName;
        }
    }

    public SpiritType _type;

    /// <summary>
    /// SpiritManager puts this first in every conversation search string it builds.
    /// </summary>
    [StringConversationQuery]
    public string _spiritPrefix;

    /// <summary>
    /// SpiritLoader loads this scene additively for requested spirits.
    /// </summary>
    public SceneField _spiritScene;

    public SceneField _buildingScene;

    public List<ConditionalPortrait> _conditionalPortraits;

    public List<ConditionalName> _conditionalNames;

    public Sprite _defaultPortraitIcon;
    public LocalizedString _localizedDefaultName;

    public bool _isFemale;

    /// <summary>
    /// SpiritManager uses this query when an item's give category is not NORMAL.
    /// </summary>
    [StringConversationQuery]
    public string _refuseItemConversation = "Give Refuse";

    public List<StatusFlag> _innateSpiritStatus = new List<StatusFlag>();

    [Tooltip ("Will mark those conversations as having occured if they were available when any conversation start")]
    public List<Conversation> _markOccuranceOnAnyConversation = new List<Conversation>();

}
