/*
 * Object node whose prerequisites are the nodes wired to its requirements input plus an optional
 * _knowledge node. The static evaluateNodes set marks nodes under study, and changing it reruns
 * the full update, which then includes the detailed pass. That pass fills _directRequirements and
 * the inverse _unlocks with the nearest object nodes, and fills the transitive
 * _smallestRequirements. It also fills _dependsOnIt with every object node whose transitive set
 * holds this one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using XNode;


[Node.NodeAutoRename]
public class DependencyObjectNode : DependencyNode
{
    [Input(Node.ShowBackingValue.Never, Node.ConnectionType.Multiple, Node.TypeConstraint.None, false)][SerializeField][HideInInspector]
    private DependencyNode requirements;
    public DependencyNode _knowledge;
    [NonSerialized] public List<DependencyObjectNode> _dependsOnIt;
    [NonSerialized] public HashSet<DependencyObjectNode> _unlocks;
    [NonSerialized] public List<DependencyObjectNode> _directRequirements;
    
    public static HashSet<DependencyObjectNode> evaluateNodes = new HashSet<DependencyObjectNode>();
    /// <summary>
    /// Adding a node that is already present does nothing and skips the update.
    /// </summary>
    public void AddEvaluateNode()
    {
        if (!evaluateNodes.Contains(this))
        {
            evaluateNodes.Add(this);
            UpdateAllDependencyNodes();
        }
    }
    
    public void RemoveEvaluateNode()
    {
        if (evaluateNodes.Contains(this))
        {
            evaluateNodes.Remove(this);
            UpdateAllDependencyNodes();
        }
    }
    
    /// <summary>
    /// Always reruns the update, even when the set was already empty.
    /// </summary>
    public static void ClearEvaluateNodes()
    {
        evaluateNodes.Clear();
        UpdateAllDependencyNodes();
    }
    
    /// <summary>
    /// Memoised: once the set is non-empty it is returned as is. Example: with C requiring B and B
    /// requiring A, A gets {A}, B gets {A, B} and C gets {A, B, C}.
    /// </summary>
    public override HashSet<DependencyNode> CalculateSmallestRequirements(ref HashSet<DependencyNode> visitedNodes)
    {
        if (!visitedNodes.Contains(this))
        {
            visitedNodes.Add(this);
        }
        else
        {
            // A revisit on the same walk returns whatever has been gathered so far, which may be
            // partial.
            return _smallestRequirements;
        }

        if (_smallestRequirements.Count == 0) //this also puts the first reference of the object node at the first spot of the list.
        {
            foreach (var n in GetInputValues<DependencyNode>("requirements", Array.Empty<DependencyNode>()))
            {
                _smallestRequirements.UnionWith(n.CalculateSmallestRequirements(ref visitedNodes));
            }
            
            if (_knowledge != null)
            {
                _smallestRequirements.UnionWith(_knowledge.CalculateSmallestRequirements(ref visitedNodes));
            }

            _smallestRequirements.Add(this);
        }

        
        return _smallestRequirements;
    }
    
    /// <summary>
    /// Ignores the array passed in and builds the list from the input port plus _knowledge; with no
    /// prerequisites the node is a root and valid.
    /// </summary>
    protected override bool EvaluateRequirement(HashSet<DependencyNode> visitedNodes, DependencyNode[] requirements)
    {
        var req = GetInputValues<DependencyNode>("requirements", Array.Empty<DependencyNode>());
        if (_knowledge != null)
        {
            Array.Resize(ref req, req.Length + 1);

            req[req.Length - 1] = _knowledge;
        }

        if (req.Length == 0)
        {
            return true;
        }

        if (req.Length != 0 && base.EvaluateRequirement(visitedNodes, req))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Each input walks with its own visited set, and the walk stops at the first object node it
    /// reaches, so only the nearest ones are collected.
    /// </summary>
    public void CalculateDirectObjectDependencies(ref HashSet<DependencyObjectNode> directRequirements)
    {
        foreach (var n in GetInputValues<DependencyNode>("requirements", Array.Empty<DependencyNode>()))
        {
            var visitedNodes = new HashSet<DependencyNode>();
            n.GetObjectNodeDependencies(ref directRequirements, ref visitedNodes);
        }

        if (_knowledge != null)
        {
            HashSet<DependencyNode> visitedNodes = new HashSet<DependencyNode>();
            _knowledge.GetObjectNodeDependencies(ref directRequirements, ref visitedNodes);
        }
    }

    protected override void GetObjectNodeDependenciesInternal(ref HashSet<DependencyObjectNode> objNodeRequirements, ref HashSet<DependencyNode> visitedNodes)
    {
        objNodeRequirements.Add(this);
    }

    /// <summary>
    /// Null inputs and links back to this node are skipped, and _knowledge must also be completed.
    /// </summary>
    public override bool AreRequirementsMetFromHashSet(HashSet<DependencyNode> completeNodes)
    {
        //only valid if all inputs are in the hashset
        foreach (var n in GetInputValues<DependencyNode>("requirements", Array.Empty<DependencyNode>()))
        {
            if (n != null && !completeNodes.Contains(n) && n != this) //weird not allowed connections. Ignore.
                return false;
        }

        if (_knowledge != null && !completeNodes.Contains(_knowledge))
        {
            return false;
        }

        return true;
    }

    protected override void UpateDetailedInformationEarly()
    {
        // Relies on UpdateAllDependencyNodes having just replaced _directRequirements and every
        // _unlocks set, which start unset.
        var directRequirements = new HashSet<DependencyObjectNode>();
        CalculateDirectObjectDependencies(ref directRequirements); //Recalculate direct requirements
        foreach (var dr in directRequirements)
        {
            _directRequirements.Add(dr);
            dr._unlocks.Add(this);
        }

        // Cleared so the ordered pass starts from an empty set.
        _smallestRequirements.Clear();
    }

    protected override void UpateDetailedInformationLate(DependencyObjectNode[] allObjNodes)
    {
        // Checks every other object node, so the cost grows with the square of their count.
        _dependsOnIt = new List<DependencyObjectNode>();
        foreach (var obj in allObjNodes)
        {
            if (obj != this && obj._smallestRequirements.Contains(this))
            {
                _dependsOnIt.Add(obj);
            }
        }
    }

}
