/*
 * Base node of an xNode dependency graph. ValidateRequirements finds a node's validity by checking
 * its prerequisites recursively along a path set, and caches the result per global cache id.
 * UpdateAllDependencyNodes changes that id and revalidates every node in memory whenever the graph
 * changes. When detailed information is on, or any node is being evaluated, the update also
 * processes nodes in requirement order to build each node's transitive requirement set. It calls
 * the virtual Early, main and Late hooks that subclasses use to fill object-level links, and ends
 * with AfterDepencyNodeUpdate on every node.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using XNode;
using Random = UnityEngine.Random;
using System.Diagnostics;


[Node.NodeTint(0, 255, 255)] //top area
public class DependencyNode : Node
{
	/// <summary>
	/// Output port through which other nodes link to this one; GetValue hands back the node itself
	/// as the port value.
	/// </summary>
	[Output(Node.ShowBackingValue.Never, Node.ConnectionType.Multiple, false)][SerializeField][HideInInspector]
	private DependencyNode self;

	[HideInInspector] public bool _isActive = true;
	[HideInInspector] public string _comment;
	[HideInInspector] public List<UnityEngine.Object> _links = new List<UnityEngine.Object>();
	private bool _cachedState = false;
	private int _lastCacheId = -1;
	private HashSet<DependencyNode> _cachedVisitedNodes = new HashSet<DependencyNode>();
	[NonSerialized] public HashSet<DependencyNode> _smallestRequirements = new HashSet<DependencyNode>();
	[NonSerialized] public List<DependencyObjectNode> _objRequirements;
	public bool isValid
	{
		get
		{
			return _cachedState && isCompletionCacheValid;
		}
	}
	
	public bool isStandardValid
	{
		get
		{
			return _cachedState;
		}
	}

	public bool isCompletionCacheValid
	{
		get
		{
			// True outside completion mode or without a completion cache; otherwise the cache
			// decides whether this node counts.
			return !DependencyGraph._isInCompletionMode || DependencyGraph._completionCache == null || DependencyGraph._completionCache.IsNodeWarningOrValid(this);
		}
	}
	
	/// <summary>
	/// Every node load reruns the full update across all nodes.
	/// </summary>
	protected virtual void Awake()
	{
		UpdateAllDependencyNodes();
	}
	protected virtual void OnValidate()
	{
		
	}
	
	public override void OnCreateConnection(NodePort from, NodePort to)
	{
		UpdateAllDependencyNodes();
	}

	public override void OnRemoveConnection(NodePort port)
	{
		UpdateAllDependencyNodes();
	}

	/// <summary>
	/// Accumulates time spent in UpateDetailedInformation over one update and is reset at the start
	/// of each.
	/// </summary>
	public static Stopwatch _swRequirements = new Stopwatch();
	private static int _activeCacheId = 0;
	private static double _lastUpdateTime = 0;
	private static bool _calculateDetailedInformation = false;
	
	public static bool HasDetailedInformation()
	{
		return _calculateDetailedInformation;
	}

	public static void ToggleDetailedInformation(bool isOn)
	{
		_calculateDetailedInformation = isOn;
		UpdateAllDependencyNodes();
	}

	public override object GetValue(NodePort port)
	{
		return this; //this is just a placeholder, xnode nodes need to return a value.
	}

	/// <summary>
	/// Copies the path rather than adding to it, so sibling prerequisites each see only their own
	/// ancestors.
	/// </summary>
	private HashSet<DependencyNode> CreateNewVisistedNodes(HashSet<DependencyNode> src)
	{
		HashSet<DependencyNode> hs = src != null ? new HashSet<DependencyNode>(src) : new HashSet<DependencyNode>();
		hs.Add(this);
		return hs;
	}
	
	public static void UpdateAllDependencyNodes()
	{
		_swRequirements.Reset();

		// Finds every loaded node of the type, including ones in assets and inactive objects, not
		// just the open scene.
		DependencyNode[] allNodes = Resources.FindObjectsOfTypeAll<DependencyNode>();
        DependencyObjectNode[] allObjNodes = Resources.FindObjectsOfTypeAll<DependencyObjectNode>(); 
        Dictionary<DependencyNode, bool> assetchecked = new Dictionary<DependencyNode, bool>();
		bool calculateEvaluatedRequirements = _calculateDetailedInformation || DependencyObjectNode.evaluateNodes.Count > 0;
		
		// A fresh id makes every node's cached validity stale, so the loop below recomputes each
		// node once.
		_activeCacheId = Random.Range(Int32.MinValue,Int32.MaxValue); //Hack to invalidate old caches, changes the global cacheId per update.
		
		foreach (var node in allNodes)
		{
			node.ValidateRequirements();
		}

		List<DependencyObjectNode> validNodes = GetValidNodes(allObjNodes);

        if (calculateEvaluatedRequirements) //if has to be calculated
        {
	        //reset all requirement flags
	        foreach (var node in allNodes)
	        {
		        node._smallestRequirements = new HashSet<DependencyNode>();
	        }

			//reset 
			foreach (var node in allObjNodes)
			{
				node._unlocks = new HashSet<DependencyObjectNode>();
				node._dependsOnIt = new List<DependencyObjectNode>();
				node._directRequirements = new List<DependencyObjectNode>();
			}
			
			foreach (var node in allNodes)
			{
				// Runs after the reset above because object nodes add themselves into other nodes'
				// freshly created unlock sets.
				node.UpateDetailedInformationEarly();
			}

			{
				// Processes nodes in rounds, each round taking every remaining node whose inputs
				// are all completed. Example: with A having no inputs and B requiring A, A is
				// taken in round one and B in round two. A round with no candidates, such as a
				// cycle, logs and stops, leaving the rest without detailed sets.
				List<DependencyNode> remainingNodes = new List<DependencyNode>(allNodes);
				HashSet<DependencyNode> completedNodes = new HashSet<DependencyNode>();
				while (remainingNodes.Count > 0)
				{
					List<DependencyNode> newCompleted = new List<DependencyNode>();
					for (int i = 0; i < remainingNodes.Count; i++)
					{
						if (remainingNodes[i].AreRequirementsMetFromHashSet(completedNodes))
						{
							newCompleted.Add(remainingNodes[i]);
						}
					}

					if (newCompleted.Count == 0)
					{
						UnityEngine.Debug.Log("Dependencies requirements might be wrong");
						break;
					}

					for (int i = 0; i < newCompleted.Count; i++)
					{
						foreach (var jj in remainingNodes)
						{
							// Clears the partial sets of all nodes not yet completed, including
							// the current one, while completed nodes keep theirs as reusable
							// results.
							jj._smallestRequirements.Clear();
						}
						newCompleted[i].UpateDetailedInformation();
						
						completedNodes.Add(newCompleted[i]);
						remainingNodes.Remove(newCompleted[i]);
						
					}
				}
			}
			
			foreach (var node in allNodes)
			{
				// Needs every transitive set to be final, so it runs only after the ordering loop.
				node.UpateDetailedInformationLate(allObjNodes);
			}
		}
		
		foreach (var node in allNodes)
		{
			node.AfterDepencyNodeUpdate();
		}
	}

	/// <summary>
	/// Forces one detailed update, then restores the previous setting.
	/// </summary>
	public static void CalculateDetailedInformation()
	{
		bool wasCalc = _calculateDetailedInformation;
		_calculateDetailedInformation = true;
		UpdateAllDependencyNodes();
		_calculateDetailedInformation = wasCalc;
	}

	protected virtual void UpateDetailedInformationEarly()
	{
		
	}
	
	protected virtual void UpateDetailedInformation()
	{
		_swRequirements.Start();
		
		_smallestRequirements.Clear();
		var visitedNodes = new HashSet<DependencyNode>();
		CalculateSmallestRequirements(ref visitedNodes);
		_objRequirements = new List<DependencyObjectNode>();
		foreach (var n in _smallestRequirements)
		{
			if (n is DependencyObjectNode && n as DependencyObjectNode != this)
			{
				_objRequirements.Add(n as DependencyObjectNode);
			}
		}
		_swRequirements.Stop();
	}

	protected virtual void UpateDetailedInformationLate(DependencyObjectNode[] allObjNodes)
	{
		
	}
	
	private static List<DependencyObjectNode> GetValidNodes(DependencyObjectNode[] allObjNodes)
	{
		List<DependencyObjectNode> nodes = new List<DependencyObjectNode>();
		foreach (var node in allObjNodes)
		{
			if (node.isValid)
				nodes.Add(node);
		}

		return nodes;
	}
	
	
	
	public bool ValidateRequirements(HashSet<DependencyNode> visitedNodes = null)
	{
		if (visitedNodes != null) //for direct checks, don't use cache.
		{
			// Only recursive calls fail fast on inactive nodes or on ones the completion cache
			// rejects; a top-level call goes straight to the cache check.
			if (!_isActive || !isCompletionCacheValid) return false;
		}
		if (visitedNodes == null) visitedNodes = new HashSet<DependencyNode>();

		// Recomputes when the id has changed, or when a failed result came from a different path,
		// since failure can depend on the path, such as a cycle through it. Stored paths include
		// the node itself, so a top-level call never matches them and always recomputes a failure.
		if (_lastCacheId != _activeCacheId || (!_cachedState && !visitedNodes.SetEquals(_cachedVisitedNodes)))
		{
			// Being on the current path already means a cycle, so the node counts as invalid.
			if (visitedNodes.Contains(this)) { _cachedState = false; }
			else
            {
                _cachedState = AreRequirementsPossible(CreateNewVisistedNodes(visitedNodes));
            }
			

			_lastCacheId = _activeCacheId;
			_cachedVisitedNodes = new HashSet<DependencyNode>(CreateNewVisistedNodes(visitedNodes));
		}
		return _cachedState;
	}

	protected virtual bool AreRequirementsPossible(HashSet<DependencyNode> visitedNodes = null)
	{
		return EvaluateRequirement(visitedNodes, GetInputValues<DependencyNode>("requirements", Array.Empty<DependencyNode>()));
	}

	public virtual HashSet<DependencyNode> CalculateSmallestRequirements(ref HashSet<DependencyNode> visitedNodes)
	{
		if (_smallestRequirements.Count == 0)
		{
			_smallestRequirements.Add(this);
		}

		return _smallestRequirements;
	}

	public virtual bool AreRequirementsMetFromHashSet(HashSet<DependencyNode> completeNodes)
	{
		return true;
	}

	/// <summary>
	/// Fails on the first prerequisite that is already on the path or that does not validate; with
	/// no prerequisites it succeeds.
	/// </summary>
	protected virtual bool EvaluateRequirement(HashSet<DependencyNode> visitedNodes, DependencyNode[] requirements)
	{
        foreach (var prequisiteNode in requirements)
        {
	        if (visitedNodes.Contains(prequisiteNode))
	        {
		        return false;
	        }
            if (!prequisiteNode.ValidateRequirements(visitedNodes))
            {
                return false;
            }
        }
        
        return true;
	}

	public void GetObjectNodeDependencies(ref HashSet<DependencyObjectNode> objNodeRequirements, ref HashSet<DependencyNode> visitedNodes)
	{
		// The visited guard stops repeated visits and loops; the base hook adds nothing, so plain
		// nodes end the walk.
		if (!visitedNodes.Contains(this))
		{
			visitedNodes.Add(this);
		}
		else
		{
			return;
		}
		GetObjectNodeDependenciesInternal(ref objNodeRequirements, ref visitedNodes);
	}
	
	protected virtual void GetObjectNodeDependenciesInternal(ref HashSet<DependencyObjectNode> objNodeRequirements, ref HashSet<DependencyNode> visitedNodes)
	{
	}

	protected virtual void AfterDepencyNodeUpdate()
	{
		
	}

	/// <summary>
	/// True when any evaluated node's transitive set contains this node; only a detailed update
	/// fills these sets.
	/// </summary>
	public bool isEssentialToEvaluatedNode
	{
		get
		{
			foreach (var n in DependencyObjectNode.evaluateNodes)
			{
				if (n._smallestRequirements.Contains(this)) return true;
			}

			return false;
		}
	}
	
}
