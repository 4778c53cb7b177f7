/*
 * Serializable data for a document item. DocumentOpenedEffect groups the effects tied to opening a
 * document: flags to add or remove, status flags, an event, glims, items, knowledge changes and
 * destination visibility changes. DocumentData is a creatable item asset holding the open sprite,
 * owner, localized text, optional replacement texts and a list of those effect groups.
 * DocumentInfo pairs one document asset with whether it has been opened.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class DocumentOpenedEffect
{
	public string eventInfo = "";
    public GameFlag addGameFlag;
    public GameFlag removeGameFlag;
    public bool isTempFlag = false;
    public SpiritSatusFlag addStatusFlag;
    public SpiritSatusFlag removeStatusFlag;
    public GameEventType fireEvent;
    public int glims = 0;
    public bool deleteItemWhenOpened=false;
	public List<ItemStack> items = new List<ItemStack>();
	public List<KnowledgeChange> knowledgeChanges = new List<KnowledgeChange>();
	public List<NavDestinationVisibilityChange> addDestinationVisbilities = new List<NavDestinationVisibilityChange>();
}

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Item/DocumentData", order = 1)]
public class DocumentData : ItemData
{
    public Sprite _openDocumentSprite;
    public SpiritType _documentOwnership;

    // Document text
    [LocalizedTextArea(160)]
    public LocalizedString _locDocumentText;

    /// <summary>
    /// Paired with the two localized strings below, which hold the title and description for the
    /// opened state.
    /// </summary>
    public bool _changeTextsWhenOpened = false;
    public LocalizedString _locDocumentOpenedTitle;
    public LocalizedString _locDocumentOpenedDescription;

    public bool _isBottle = false;

    /// <summary>
    /// Each entry is a separate effect group, so one document can carry several.
    /// </summary>
    public List<DocumentOpenedEffect> _effectsWhenDocumentOpened = new List<DocumentOpenedEffect>();
}

public class DocumentInfo
{
    public DocumentData document;
    /// <summary>
    /// Runtime record only; it is not serialized, unlike the two classes above.
    /// </summary>
    public bool opened;
    
    public DocumentInfo(DocumentData document, bool opened)
    {
        this.document = document;
        this.opened = opened;
    }
}
