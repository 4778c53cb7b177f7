/*
 * Holds a GameStats record of distance travelled and achievement ids, published in GameUtil. It
 * turns the record to and from bytes through DataSerializer for the SerializableObject save flow.
 * NewSerializable resets the record for a fresh game.
 */
using System;
using System.Collections.Generic;

// Records the game's statistics (distance travelled by boat, achievements earned), kept in the save game.
public class GameStatsRecorder : SerializableObject
{
    [Serializable]
    public class GameStats
    {
        public float unitsTraveled;
        public List<AchievementId> achievements = new List<AchievementId>();
    }

    public GameStats _gameStats = new GameStats();

    protected override void Awake()
    {
        GameUtil.GameStatsRecorder = this;
        base.Awake();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The global is cleared only if no other recorder has replaced it.
        if (GameUtil.GameStatsRecorder == this)
        {
            GameUtil.GameStatsRecorder = null;
        }
    }

    public void AddAchievement(AchievementId id)
    {
        // The list keeps each id at most once. Contains scans the whole list, so its cost grows
        // with the number of achievements.
        if (!_gameStats.achievements.Contains(id))
        {
            _gameStats.achievements.Add(id);
        }
    }

    public override byte[] Serialize()
    {
        return DataSerializer.Serialize(_gameStats);
    }

    public override void Deserialize(byte[] data)
    {
        // When the serializer returns null, the record falls back to empty stats instead of
        // staying null.
        _gameStats = DataSerializer.Deserialize<GameStats>(data) ?? new GameStats();
    }

    public override void NewSerializable()
    {
        _gameStats = new GameStats();
    }
}
