/*
 * Declares the dependency graph asset, the node completion states and a cache asset that maps each
 * DependencyNode to its completion data. The graph exposes a static cache reference and a static
 * mode flag for other code to share. The cache creates an entry for a node on first lookup, with a
 * default state chosen by the kind of node.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using XNode;

public enum DependencyNodeCompletionState { Invalid, Valid, Warning, Highlight }

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Tools/DependencyGraph", order = 1000)]
public class DependencyGraph : NodeGraph
{
    public static DependencyGraphCompletionCache _completionCache;
    public static bool _isInCompletionMode;
    private const string DEFAULT_COMPLETION_CACHE_GUID = "873ef065f39d7964f90ef49cbc04c82d";

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }
}

[UnityEngine.SerializeField]
public class DependencyNodeCompletionData
{
    public DependencyNodeCompletionState completionState;
    public string comment;
}

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Tools/DependencyGraphCompletionCache", order = 1001)]
public class DependencyGraphCompletionCache : SerializedScriptableObject
{
    public DependencyNodeCompletionState _defaultObjectState;
    public DependencyNodeCompletionState _defaultOtherState = DependencyNodeCompletionState.Valid;
    /// <summary>
    /// These are compared with node.name by exact string match, which is why both casings are
    /// listed.
    /// </summary>
    public List<string> _otherTreatedAsObject = new List<string>()
    {
        "Blueprint",
        "blueprint"
    };
    /// <summary>
    /// A plain Dictionary is not serialized by Unity itself; the Odin SerializedScriptableObject
    /// base stores it.
    /// </summary>
    [SerializeField]
    private Dictionary<DependencyNode, DependencyNodeCompletionData> _nodeCompletionStates = new Dictionary<DependencyNode, DependencyNodeCompletionData>();

    /// <summary>
    /// The first lookup inserts an entry. Object nodes, and nodes named in _otherTreatedAsObject,
    /// get _defaultObjectState; all others get _defaultOtherState. Changing a default later does
    /// not affect entries already created.
    /// </summary>
    public DependencyNodeCompletionData GetCompletionData(DependencyNode node)
    {
        if (!_nodeCompletionStates.ContainsKey(node))
        {
            _nodeCompletionStates.Add(node, new DependencyNodeCompletionData());
            if (node is DependencyObjectNode || _otherTreatedAsObject.Find(p => p == node.name) != null)
            {
                _nodeCompletionStates[node].completionState = _defaultObjectState;
            }
            else
            {
                _nodeCompletionStates[node].completionState = _defaultOtherState;
            }
        }

        return _nodeCompletionStates[node];
    }

    public bool IsNodeWarningOrValid(DependencyNode node)
    {
        DependencyNodeCompletionData nodeData = GetCompletionData(node);
        // Invalid and Highlight count as false. Calling this also creates an entry for a node not
        // yet cached.
        return nodeData.completionState == DependencyNodeCompletionState.Warning || nodeData.completionState == DependencyNodeCompletionState.Valid;
    }
}
