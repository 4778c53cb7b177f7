using System;
using System.Collections.Generic;
using UnityEngine;

// A save slot's spirit portraits: each one shows while its spirit is a passenger on the boat in that slot's save.
public class SpiritsInGameSaveSlot : MonoBehaviour {
    [Serializable]
    public class SpiritPortrait {
        public SpiritType spirit;
        public GameObject portrait;
    }

    public int _saveIndex;
    public List<SpiritPortrait> _portraits = new List<SpiritPortrait>();

    private void OnEnable() {
        SaveGame saveGame = SaveManager.GetInstance().GetSaveGame(_saveIndex);
        foreach (SpiritPortrait spiritPortrait in _portraits) {
            if (spiritPortrait.portrait != null) {
                SpiritState state = saveGame.IsEmpty() ? null : saveGame.GetSpiritState(spiritPortrait.spirit);
                spiritPortrait.portrait.SetActive(state != null && state.HasStatusFlag(StatusFlag.ON_BOARD) && state.HasStatusFlag(StatusFlag.WELCOMED) && !state.HasStatusFlag(StatusFlag.RELEASED));
            }
        }
    }
}
