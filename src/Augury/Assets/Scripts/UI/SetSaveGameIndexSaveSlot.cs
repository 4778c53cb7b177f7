/*
 * Stores a save slot index together with lists of the components tied to that slot, such as
 * SaveSlotButton and SetSelectedElementOnEnableIfCurrentSave; it has no behaviour of its own.
 */
using System.Collections.Generic;
using UnityEngine;

public class SetSaveGameIndexSaveSlot : MonoBehaviour {
    public int saveIndex;
    public List<SpiritsInGameSaveSlot> spiritsInGameSaveSlots = new List<SpiritsInGameSaveSlot>();
    public List<EnableIfHasSaveMenuAction> enableIfHasSaveMenuActions = new List<EnableIfHasSaveMenuAction>();
    public List<SaveSlotButton> saveSlotButtons = new List<SaveSlotButton>();
    public List<UpdateTextWithSaveInfos> updateTextWithSaveInfos = new List<UpdateTextWithSaveInfos>();
    public List<SetSelectedElementOnEnableIfCurrentSave> setSelectedElements = new List<SetSelectedElementOnEnableIfCurrentSave>();
    public List<FlagEnableForSpecificSaveGame> flagEnableForSpecificSaves = new List<FlagEnableForSpecificSaveGame>();
    public List<ProgressWatcher> progressWatchers = new List<ProgressWatcher>();
}
