using System;
using System.Collections.Generic;

// What the player's profile knows of the save slots: which hold a game, and where and how long it was played.
[Serializable]
public class UserInfo
{
    [Serializable]
    public class SaveGameInfo
    {
        public string level;
        public float playedTime;
        public DateTime savedAt;
    }

    public Dictionary<int, SaveGameInfo> _saveGames = new Dictionary<int, SaveGameInfo>();

    public void UpdateSaveGameInfo(int index, SaveGame saveGame)
    {
        if (saveGame == null)
        {
            _saveGames.Remove(index);
            return;
        }
        _saveGames[index] = new SaveGameInfo { level = saveGame._currentLevel, playedTime = saveGame._realPlayedTime, savedAt = DateTime.Now };
    }

    public bool SaveGameExist(int index)
    {
        return _saveGames.ContainsKey(index);
    }
}
