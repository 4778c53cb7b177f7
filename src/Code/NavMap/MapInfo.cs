/*
 * Serializable display data for a map location: thumbnails, localized name and region, an event
 * flag, and knowledge entries each paired with a minimum nav visibility.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MapInfo
{
    [System.Serializable]
    public class ConditionalKnowledge
    {
        public SimpleKnowledge _knowledge;
        public NavVisibility _minimumRequirement;
    }

    public Sprite _thumbnail;
    public Sprite _velretroThumbnail;
    [HideInInspector]
    public string _name;
    public LocalizedString _nameLOC;
    [HideInInspector]
    public string _regionName;
    public LocalizedString _regionNameLOC;
    public bool _isEvent = false;
    public List<ConditionalKnowledge> conditionalKnowledges = new List<ConditionalKnowledge>();
}
