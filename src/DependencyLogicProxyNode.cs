/*
 * A dependency node that applies OR, AND or COUNT logic to a list held directly in _nodes rather
 * than to graph connections. Its requirement walk follows DependencyLogicNode's, with an extra
 * COUNT branch that unions only the _count cheapest inputs. OnValidate starts a global
 * dependency-node update when _nodes holds an entry missing from _validationCache, and
 * AfterDepencyNodeUpdate refreshes that cache afterwards. Before serialization, _numbers loses any
 * pair whose node is no longer in _nodes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using XNode;

[Node.NodeAutoRename]
[Node.NodeWidth(270)]
[Node.NodeTint(255, 0, 255)]
public class DependencyLogicProxyNode : DependencyNode, ISerializationCallbackReceiver
{
	public List<DependencyNode> _nodes;
	[HideInInspector]
	public List<NodeValuePair> _numbers = new List<NodeValuePair>();
    [UnityEngine.SerializeField]
    [UnityEngine.HideInInspector]    
	private List<DependencyNode> _validationCache;
	public DependencyLogicNode.LogicType _type;
    public int _count;


    [System.Serializable]
    public class NodeValuePair
    {
	    public DependencyNode node;
	    public float value;
	    public NodeValuePair(DependencyNode aNode, float aValue) { node = aNode; value = aValue; }
    }

	protected override void OnValidate()
	{
		base.OnValidate();
		for (int i = 0; i < _nodes.Count; i++)
		{
			if (_validationCache == null || !_validationCache.Contains(_nodes[i]))
			{
                // One global update covers every node, so the loop stops at the first uncached
                // entry.
                DependencyNode.UpdateAllDependencyNodes();
				return;
			}
		}
	}

	protected override void AfterDepencyNodeUpdate()
	{
		_validationCache = new List<DependencyNode>(_nodes);
	}

	public override HashSet<DependencyNode> CalculateSmallestRequirements(ref HashSet<DependencyNode> visitedNodes)
    {                
        // optimization to not do computation for already calculated nodes
        if (!visitedNodes.Contains(this)) { visitedNodes.Add(this); }
        else { return _smallestRequirements; }

        if (_smallestRequirements.Count > 0)
        {
            return _smallestRequirements;
        }

        // OR with a single entry goes to the union branch below, which gives the same set without
        // scoring.
        if (_type == DependencyLogicNode.LogicType.OR && _nodes.Count > 1)
        {
            HashSet<DependencyNode> thisRequirements = null;
            int distance = 0;
            foreach (var node in _nodes)
            {
	            if (node == null) { continue; }
	            HashSet<DependencyNode> optimizationNodes = new HashSet<DependencyNode>(visitedNodes);
	            HashSet<DependencyNode> otherRequirements = node.CalculateSmallestRequirements(ref optimizationNodes);
	            if (!visitedNodes.Contains(node)) { visitedNodes.Add(node); }
	            // Invalid or inactive entries get a 20000 penalty, so any valid active branch is
	            // preferred unless its set is more than 20000 larger.
	            int nodeScore = node.isValid && node._isActive ? otherRequirements.Count: otherRequirements.Count + 20000;
	            if (thisRequirements == null || nodeScore < distance)
	            {
		            thisRequirements = otherRequirements;
		            distance = nodeScore;
	            }
            }

            if (thisRequirements != null)
            {
	            foreach (DependencyNode node in thisRequirements)
	            {
		            visitedNodes.Add(node);
	            }
	            
	            _smallestRequirements.UnionWith(thisRequirements);
            }
        }
        else if (_type == DependencyLogicNode.LogicType.COUNT)
        {
	        List<KeyValuePair<int, HashSet<DependencyNode>>> hashSets = new List<KeyValuePair<int, HashSet<DependencyNode>>>();
	        
			foreach (var node in _nodes)
	        {
		        if (node == null) { continue; }
		        HashSet<DependencyNode> optimizationNodes = new HashSet<DependencyNode>(visitedNodes);
		        HashSet<DependencyNode> otherRequirements = node.CalculateSmallestRequirements(ref optimizationNodes);
		        if (!visitedNodes.Contains(node)) { visitedNodes.Add(node); }
		        int nodeScore = node.isValid && node._isActive ? otherRequirements.Count : otherRequirements.Count + 20000;
		        hashSets.Add(new KeyValuePair<int, HashSet<DependencyNode>>(nodeScore, otherRequirements));
	        }

	        // Sorts ascending by score. List.Sort is not stable, so entries with equal scores may
	        // come out in either order.
	        hashSets.Sort((KeyValuePair<int, HashSet<DependencyNode>> a, KeyValuePair<int, HashSet<DependencyNode>> b) => a.Key.CompareTo(b.Key));
	        
	        // For example, with _count = 2 and scores 3, 20001 and 5, the sets scoring 3 and 5 are
	        // unioned. A _count larger than the list uses every set, and a _count of zero or less
	        // adds none.
	        for (int i = 0; i < _count && i < hashSets.Count; i++)
	        {
		        foreach (DependencyNode node in hashSets[i].Value)
		        {
			        visitedNodes.Add(node);
		        }
	            
		        _smallestRequirements.UnionWith(hashSets[i].Value);
	        }
        }
        else
        {
            // Reached by AND, and by OR with zero or one entries: the sets of all non-null entries
            // are unioned.
            foreach (var node in _nodes)
            {
                if (node != null)
                {
                    _smallestRequirements.UnionWith(node.CalculateSmallestRequirements(ref visitedNodes));
                }
            }
        }

        _smallestRequirements.Add(this);
        return _smallestRequirements;
    }

    protected override bool AreRequirementsPossible(HashSet<DependencyNode> visitedNodes = null)
    {
        // An empty list can never be satisfied, whatever the logic type.
        if (_nodes.Count == 0)
        {
            return false;
        }

		if (_type == DependencyLogicNode.LogicType.AND)
		{
            foreach (DependencyNode node in _nodes)
            {
                if (node == null) { continue; }
                // A self-reference fails AND outright. Nulls are skipped, so a list holding only
                // nulls passes.
                if (node == this || !node.ValidateRequirements(visitedNodes))
                {
                    return false;
                }
            }

			return true;
		}
		else if (_type == DependencyLogicNode.LogicType.OR)
		{
			foreach (DependencyNode node in _nodes)
            {
                // OR skips nulls and self-references and succeeds on the first entry that
                // validates.
                if (node == null || node == this) { continue; }
				if (node.ValidateRequirements(visitedNodes))
				{
					return true;
				}
			}
		}
		else if (_type == DependencyLogicNode.LogicType.COUNT)
		{
			int count = 0;
			foreach (DependencyNode node in _nodes)
			{
                if (node == null) { continue; }
                if (node != this && node.ValidateRequirements(visitedNodes))
				{
					count++;
				}

				// The threshold is checked after each non-null entry, so a _count of zero or less
				// returns true on the first non-null entry.
				if (count >= _count)
				{
					return true;
				}
	        }
		}

		return false;
    }

	public override bool AreRequirementsMetFromHashSet(HashSet<DependencyNode> completeNodes)
    {
        // Unlike AreRequirementsPossible, an empty list here gives true for AND and false for OR
        // and COUNT.
        if (_type == DependencyLogicNode.LogicType.AND)
        {
            foreach (DependencyNode node in _nodes)
            {
                if (node != null && !completeNodes.Contains(node))
                {
                    return false;
                }
            }

            return true;
        }
        else if (_type == DependencyLogicNode.LogicType.OR)
        {
            foreach (DependencyNode node in _nodes)
            {
                if (node != null && completeNodes.Contains(node))
                {
                    return true;
                }
            }

            return false;
        }
		else if (_type == DependencyLogicNode.LogicType.COUNT)
		{
			int count = 0;
            foreach (DependencyNode node in _nodes)
            {
                // Self-references are not counted toward COUNT.
                if (node != this && completeNodes.Contains(node))
                {
					count++;
				}

				if (count >= _count)
				{
					return true;
				}
			}

			return false;
		}

        return false;
    }


    protected override void GetObjectNodeDependenciesInternal(ref HashSet<DependencyObjectNode> objNodeRequirements, ref HashSet<DependencyNode> visitedNodes)
	{
        // Passes the shared sets on to each non-null entry, so all object-node dependencies
        // collect into one result.
        foreach (DependencyNode node in _nodes)
		{
            if (node != null)
            {
	            node.GetObjectNodeDependencies(ref objNodeRequirements, ref visitedNodes);
            }
		}
	}
	
	public void OnBeforeSerialize() 
	{
		// Keeps only the pairs whose node is still listed in _nodes.
		_numbers.RemoveAll(p => !_nodes.Contains(p.node));
	}

	public void OnAfterDeserialize() 
	{
	}
}
