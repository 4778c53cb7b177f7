/*
 * Tracks which document items the player has collected and whether each has been opened, and saves
 * that list. While the component is enabled, the inventory-added event records a document as
 * unopened. The first time a document is opened, the opened event fires and every effect the
 * document lists runs: flags, events, items, knowledge changes, destination visibility, currency,
 * and optionally consuming the copy. Saves store each document by asset name together with its
 * opened state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class DocumentManager : SerializableObject
{
    protected override void Awake()
    {
        base.Awake();
        // Registers itself as the global document manager that other code reaches through
        // GameUtil.
        GameUtil.DocumentManager = this;
    }

    /// <summary>
    /// Empties the collected list, or, when an item list is given, keeps only the entries whose
    /// document appears in it. With entries A, B and C and stacks of A and C, only A and C remain,
    /// and they keep their opened flags. Stacks that are not documents are ignored.
    /// </summary>
    public void ClearCollectedDocuments(List<ItemStack> itemsBeforeCheat = null)
    {
        if (itemsBeforeCheat != null && itemsBeforeCheat.Count > 0)
        {
            List<DocumentInfo> documentsAfterCheats = new List<DocumentInfo>();
            foreach (var itemStack in itemsBeforeCheat)
            {
                DocumentData docData = null;
                if (itemStack.Item is DocumentData)
                {
                    docData = itemStack.Item as DocumentData;
                    var documentInfo = _documentsCollected.Find(p => p.document == docData);
                    if(documentInfo != null)
                    {
                        documentsAfterCheats.Add(documentInfo);
                    }
                }
            }
            // The surviving entries are gathered before clearing because the lookups above read
            // the old list.
            _documentsCollected.Clear();
            _documentsCollected.AddRange(documentsAfterCheats);
        }
        else
        {
            _documentsCollected.Clear();
        }
    }

    [NonSerialized] public ActionDelegate<Action<DocumentData>> DocumentAddedToInventory = new ActionDelegate<Action<DocumentData>>();
    [NonSerialized] public ActionDelegate<Action<DocumentData>> DocumentOpened = new ActionDelegate<Action<DocumentData>>();
    /// <summary>
    /// Collected documents with their opened state, in collection order. Serialize writes this list
    /// and Deserialize rebuilds it.
    /// </summary>
    List<DocumentInfo> _documentsCollected = new List<DocumentInfo>();

    /// <summary>
    /// Documents added to the inventory while this component is disabled are not recorded.
    /// </summary>
    private void OnEnable()
    {
        DocumentAddedToInventory += AddDocumentToList;
    }

    private void OnDisable()
    {
        DocumentAddedToInventory -= AddDocumentToList;
    }

    /// <summary>
    /// Adds the document as unopened unless an entry already exists, so a repeated pickup keeps the
    /// existing opened state.
    /// </summary>
    public void AddDocumentToList(DocumentData document)
    {
        if (_documentsCollected != null && _documentsCollected.Find(p => p.document == document) == null)
        {
            _documentsCollected.Add(new DocumentInfo(document, false));
        }
    }

    public bool HasBeenOpened(DocumentData document)
    {
        DocumentInfo docInfo = _documentsCollected.Find(p => p.document == document);
        if (docInfo != null && docInfo.opened)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Only a change from unopened to opened does anything. Passing false, or naming a document
    /// that is already opened or was never collected, changes nothing and fires no event.
    /// </summary>
    public void ChangeOpenStatusOfDocument(DocumentData doc, bool open)
    {
        var newlyOpenedInfo = new List<DocumentInfo>();
        foreach (DocumentInfo documentInfo in _documentsCollected)
        {
            if (documentInfo.document == doc)
            {
                if (!documentInfo.opened)
                {
                    if (open)
                    {
                        documentInfo.opened = open;
                        ActionDelegateOverride.Invoke(DocumentOpened, doc);
                        newlyOpenedInfo.Add(documentInfo);
                    }
                }
            }
        }

        // Effects run after the loop because ApplyDocumentOpenedEffect may remove entries from
        // _documentsCollected, and removing them during the enumeration would throw.
        foreach (var openedInfo in newlyOpenedInfo)
        {
            //apply effects
            ApplyDocumentOpenedEffect(doc);
        }
    }

    /// <summary>
    /// Runs each effect entry of the document in order. Inside an entry the steps are independent,
    /// and a NONE value skips its step. Calling this directly skips any opened-state check.
    /// </summary>
    public void ApplyDocumentOpenedEffect(DocumentData doc)
    {
        for (int i = 0; i < doc._effectsWhenDocumentOpened.Count; ++i)
        {
            var effect = doc._effectsWhenDocumentOpened[i];
            //Add Game Flag
            if (effect.addGameFlag != GameFlag.NONE)
            {
                GameFlagManager.GetInstance().AddFlag(effect.addGameFlag, effect.isTempFlag);
            }

            //Remove Game Flag
            if (effect.removeGameFlag != GameFlag.NONE)
            {
                GameFlagManager.GetInstance().RemoveFlag(effect.removeGameFlag);
            }

            //Add Spirit Status Flag
            if (effect.addStatusFlag.flag != StatusFlag.NONE && effect.addStatusFlag.spirit != SpiritType.NONE)
            {
                // A spirit status change needs both a flag and a spirit; if either is NONE the
                // change is skipped.
                SpiritsStateManager.GetInstance().AddFlag(effect.addStatusFlag.spirit, effect.addStatusFlag.flag);
            }

            //Remove Spirit Status Flag
            if (effect.removeStatusFlag.flag != StatusFlag.NONE && effect.removeStatusFlag.spirit != SpiritType.NONE)
            {
                SpiritsStateManager.GetInstance().RemoveFlag(effect.removeStatusFlag.spirit, effect.removeStatusFlag.flag);
            }

            //Fire a Game Event
            if (effect.fireEvent != GameEventType.NONE)
            {
                GameUtil.EventManager.FireEvent(
                effect.fireEvent,
                new GenericGameEventParams(effect.eventInfo));
            }

            //Give Items
            for (int j = 0; j < effect.items.Count; ++j)
            {
                // Each granted stack is also reported to the activity log with its quantity.
                GameUtil.MainInventory.AddItem(effect.items[j]);
                GameUtil.ActivityLog.SendItemCollectMessage(effect.items[j].Item, effect.items[j].Quantity);
            }

            //Apply Relationship Changes
            for (int j = 0; j < effect.knowledgeChanges.Count; ++j)
            {
                effect.knowledgeChanges[j].Apply();
            }

            //Flash Destinations
            for (int j = 0; j < effect.addDestinationVisbilities.Count; ++j) {
               GameUtil.NavSystem.AddDestinationVisibility(effect.addDestinationVisbilities[j]);
            }

            // Give Cash
            if (effect.glims > 0)
            {
                // Only positive amounts are added, so zero or negative values are ignored.
                GameUtil.CurrencyManager.currency += effect.glims;
            }

            // Consumes one copy. If copies remain, the entry goes back to unopened so the next
            // copy can be opened and apply its effects again. Holding 2, one opening leaves 1 copy
            // and an unopened entry, and a second opening leaves 0 and removes the entry.
            if (effect.deleteItemWhenOpened)
            {
                var inv = GameUtil.MainInventory;
                inv.RemoveItem(doc, 1);
                int count = inv.GetItemCount(doc);
                DocumentInfo docInfo = _documentsCollected.Find(p => p.document == doc);

                //Remove it from the collected documents if out of stock
                if (count == 0)
                {
                    _documentsCollected.Remove(docInfo);
                }
                else //Otherwise set it to unopened status, so that it can be read again
                {
                    int openedDocId = _documentsCollected.FindIndex(0,_documentsCollected.Count, p => p == docInfo);

                    if (openedDocId != -1)
                    {
                        _documentsCollected[openedDocId].opened = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the save list each time. An entry with a missing document is written with an empty
    /// name.
    /// </summary>
    public override byte[] Serialize()
    {

        _saveDocumentsCollected.Clear();
        foreach (DocumentInfo docInfo in _documentsCollected)
        {

            string docString;
            if (docInfo.document == null)
            {
                docString = string.Empty;
            }
            else
            {
                docString = new System.Text.StringBuilder(docInfo.document.name).ToString();
            }

            SaveDocumentInfo saveDoc = new SaveDocumentInfo(docString, docInfo.opened);
            _saveDocumentsCollected.Add(saveDoc);
        }


        return DataSerializer.Serialize(_saveDocumentsCollected);
    }

    /// <summary>
    /// Loading replaces the list entirely, and null or empty data leaves it empty. Names are looked
    /// up through the data manager, and a result that is not a DocumentData gives an entry with a
    /// null document.
    /// </summary>
    public override void Deserialize(byte[] data)
    {

        _documentsCollected = new List<DocumentInfo>();

        if (data != null && data.Length > 0)
        {
            _saveDocumentsCollected =
        DataSerializer.Deserialize<List<SaveDocumentInfo>>(data);
            foreach (SaveDocumentInfo saveDocInfo in _saveDocumentsCollected)
            {

                DocumentData docInfo;
                if (saveDocInfo.documentString != string.Empty)
                {
                    docInfo = GameUtil.DataManager.GetItemData(saveDocInfo.documentString) as DocumentData;
                }
                else
                {
                    docInfo = null;
                }

                DocumentInfo saveDocData = new DocumentInfo(docInfo, saveDocInfo.opened);
                _documentsCollected.Add(saveDocData);
            }
        }
    }

    /// <summary>
    /// A new save starts with no collected documents.
    /// </summary>
    public override void NewSerializable()
    {
        _documentsCollected = new List<DocumentInfo>();
    }

    List<SaveDocumentInfo> _saveDocumentsCollected = new List<SaveDocumentInfo>();
    /// <summary>
    /// Save form of one entry: the document's asset name and its opened flag.
    /// </summary>
    public class SaveDocumentInfo
    {
        public string documentString;
        public bool opened;

        public SaveDocumentInfo(string documentString, bool opened)
        {
            this.documentString = documentString;
            this.opened = opened;
        }
    }
}
