/*
 * Registers itself in Awake as the game's conversation database and answers queries against a tree
 * of condition nodes. A query string is split into property words, cached per string, and handed
 * to the root node's Resolve, which appends each conversation whose node conditions pass. Unless
 * IGNORE_PRIORITY is set, the collected list is then cut down to the highest priority and, within
 * that, the lowest subpriority. Search picks one survivor, keeping the previous conversation when
 * it is still among them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System.Linq;

public class StringConversationQueryAttribute : Attribute {

}

#region Search Options

[Flags]
public enum CDSearchParameters : int {
    NONE = 0,
    IGNORE_PRIORITY = 1,
    IGNORE_HIERACHY_PRIORITY = 2,
    USE_ONLY_PROPERTIES = 4,
    REMOVE_SPIRIT_CALL = 8,
    REMOVE_SPIRIT_CALLS = REMOVE_SPIRIT_CALL,
    NO_SPIRIT_QUERY = 16
}

#endregion

public class ConversationDatabase : SerializedMonoBehaviour {
    public string _databasePath;

    public string _testSearch;
    public int _nbWords;
    public List<GameFlag> _testGameFlags = new List<GameFlag>();

    /// <summary>
    /// True when any bit of flag is set in parameters, so a combined flag such as
    /// USE_ONLY_PROPERTIES | REMOVE_SPIRIT_CALL matches if either bit is present, and NONE never
    /// matches.
    /// </summary>
    public static bool CDSearchParameters_HasFlag(CDSearchParameters parameters, CDSearchParameters flag) {
        return (parameters & flag) != 0;
    }

    /// <summary>
    /// Unity's serializer skips this field while Odin serializes it, which lets the tree hold the
    /// different ParentCDNode subclasses.
    /// </summary>
    [NonSerialized]
    [OdinSerialize]
    private ParentCDNode _database = new ParentCDNode();

    public List<Conversation> _possibleConversations = new List<Conversation>();
    /// <summary>
    /// Keyed by the raw query string; the same list instance comes back on every repeat of that
    /// query, so changing a returned list changes later searches.
    /// </summary>
    public Dictionary<string, List<string>> cachedProperties = new Dictionary<string, List<string>>();

    private void OnValidate() {
    }

    private void Awake() {
        GameUtil.ConversationDatabase = this;
    }

    /// <summary>
    /// Splits on single spaces: "greet shop" gives [greet, shop], an empty string gives an empty
    /// list, and a double space yields an empty word.
    /// </summary>
    private List<string> ParseProperties(string search)
    {
        List<string> output;
        if (!cachedProperties.TryGetValue(search, out output))
        {
            output = new List<string>();
            if (!string.IsNullOrEmpty(search))
            {
                output = new List<string>(search.Split(' '));
            }
            cachedProperties.Add(search, output);
        }

        return output;
    }

    public List<Conversation> SearchAllByProperties(string search,
        CDSearchParameters parameters = CDSearchParameters.NONE) {
        var properties = ParseProperties(search);

        var possibleConversations = new List<Conversation>();
        FindAllPossibleConversations(possibleConversations, properties,
            !CDSearchParameters_HasFlag(parameters, CDSearchParameters.IGNORE_PRIORITY), parameters);

        return possibleConversations;
    }

    /// <summary>
    /// Clears result first, so the caller's list is reused. With (priority, subpriority) pairs
    /// (2,3), (2,1), (1,0), the first pass keeps the two at priority 2 and the second keeps only
    /// (2,1); an empty result passes through unchanged.
    /// </summary>
    private void FindAllPossibleConversations(List<Conversation> result, List<string> properties, bool usePriority,
        CDSearchParameters parameters = CDSearchParameters.NONE) {
        result.Clear();

        // Search into the database (tree structure)
        _database.Resolve(properties, result, parameters);

        // Now eliminate the non-top priority results
        if (usePriority) {
            int highestPriority = System.Int32.MinValue;
            for (int i = 0; i < result.Count; i++) {
                if ((int) result[i].priority > highestPriority) {
                    highestPriority = (int) result[i].priority;
                }
            }

            for (int i = result.Count - 1; i >= 0; i--) {
                if ((int) result[i].priority != highestPriority) {
                    result.RemoveAt(i);
                }
            }

            int smallestSubpriority = System.Int32.MaxValue;
            for (int i = 0; i < result.Count; i++) {
                if (result[i].subpriority <= smallestSubpriority) {
                    smallestSubpriority = result[i].subpriority;
                }
            }

            for (int i = result.Count - 1; i >= 0; i--) {
                if (result[i].subpriority != smallestSubpriority) {
                    result.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Results land in the public _possibleConversations field, overwritten by each call. Returns
    /// null when nothing matches; otherwise Random.Range, whose upper bound is exclusive, picks an
    /// index from 0 to Count - 1.
    /// </summary>
    public Conversation Search(string search, Conversation _previousConversation = null,
        CDSearchParameters parameters = CDSearchParameters.NONE) {

        var properties = ParseProperties(search);
        
        // Search into the database (tree structure)
        FindAllPossibleConversations(_possibleConversations, properties,
            !CDSearchParameters_HasFlag(parameters, CDSearchParameters.IGNORE_PRIORITY), parameters);

        // Keep the previous conversation if it is still valid, otherwise pick one at random
        if (_possibleConversations.Count > 0) {
            if (_previousConversation != null && _possibleConversations.Contains(_previousConversation)) {
                return _previousConversation;
            }
            return _possibleConversations[UnityEngine.Random.Range(0, _possibleConversations.Count)];
        }

        return null;
    }

    [Button]
    private void TestSearch() {
        Search(_testSearch, null);
    }
}
