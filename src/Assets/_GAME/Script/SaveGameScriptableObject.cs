/*
 * An Odin-serialized ScriptableObject asset, creatable from the asset menu, that holds save fields
 * like SaveGame's but has no methods. Spirit data is keyed by SpiritType instead of int, the boat
 * position has no starting value, and there are no quests-completed, built-at-least-once,
 * blueprint index or map-link fields.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

[Serializable]
[CreateAssetMenu(fileName = "SaveGame", menuName = "Cylevo/Save/SaveGame")]
public class SaveGameScriptableObject : SerializedScriptableObject
{
    public string _playerName = "Stella";
    public string _currentLevel = "TravelScene";
    public float _realPlayedTime;

    /// <summary>
    /// The -1 default matches SaveGame's never-saved time marker.
    /// </summary>
    [SerializeField] 
    private float _currentTime = -1;

    [SerializeField] 
    private int _currency;

    [SerializeField] 
    private Vector2 _boatPosition;

    [SerializeField] 
    private float _unitsTraveled = 0f;

    public List<int> _playedOnceEverVO = new List<int>();

    [OdinSerialize]
    private List<GameFlag> _flags = new List<GameFlag>();

    [OdinSerialize]
    private Dictionary<SpiritType, SpiritState> _spiritsData = new Dictionary<SpiritType, SpiritState>();

    [SerializeField]
    private Dictionary<string, string> _boatScenes = new Dictionary<string, string>();

    [SerializeField] 
    [HideInInspector]
    private Dictionary<long, byte[]> _savableObjects =
        new Dictionary<long, byte[]>();

    [HideInInspector]
    public byte[] _mapReveal;

    [SerializeField] 
    private int _boatUpgradeIndex;
    
    [SerializeField] 
    private BoatType _boatType;

    [SerializeField]
    private HashSet<int> _onlyOnceConversationsPlayed = new HashSet<int>();

    [SerializeField]
    private Dictionary<int, float> _cooldownConversationPlayed = new Dictionary<int, float>();

    [SerializeField]
    private HashSet<int> _onlyOnceHintsShowed = new HashSet<int>();


    /// <summary>
    /// Kept out of the asset's serialized data.
    /// </summary>
    [NonSerialized]
    private HashSet<int> _oncePerSessionConversationPlayed = new HashSet<int>();
}
