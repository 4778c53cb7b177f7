/*
 * Proxy that stands in for another node: validity, transitive requirements, requirement order and
 * object-dependency walks all pass through to _node.
 */
using System;
using System.Collections.Generic;
using XNode;
using UnityEngine;

//Proxy nodes let you assign a equivalent of another node. Thus they are the same in behavior and not connectable
[Node.NodeTint(255, 0, 255)]
public class DependencyProxyNode : DependencyNode
{
    public DependencyNode _node;

    protected override void OnValidate()
    {
        // An object's string form is its name followed by its type in parentheses, so the split
        // keeps the name.
        if (_node != null)
            name = "Proxy " + (_node + "").Split('(')[0];
        
        base.OnValidate();
    }

    public override HashSet<DependencyNode> CalculateSmallestRequirements(ref HashSet<DependencyNode> visitedNodes)
    {
        if (!visitedNodes.Contains(this))
        {
            visitedNodes.Add(this);
        }
        else
        {
            return _smallestRequirements;
        }
        
        // Memoised like object nodes; the result is _node's set plus this proxy.
        if (_smallestRequirements.Count > 0)
        {
            return _smallestRequirements;
        }
        
        if (_node != null)
        {
            _smallestRequirements.UnionWith(_node.CalculateSmallestRequirements(ref visitedNodes));
        }
        
        _smallestRequirements.Add(this);
        
        return _smallestRequirements;
    }

    protected override bool AreRequirementsPossible(HashSet<DependencyNode> visitedNodes = null)
    {
        // An unset target, or one pointing at this proxy, counts as possible; otherwise the path
        // set passes on to the target.
        return _node == null || _node == this ? true : _node.ValidateRequirements(visitedNodes);
    }

    public override bool AreRequirementsMetFromHashSet(HashSet<DependencyNode> completeNodes)
    {
        // Waits in the ordered pass until the target is completed.
        if (_node != null && !completeNodes.Contains(_node))
        {
            return false;
        }
        
        return true;
    }

    protected override void GetObjectNodeDependenciesInternal(ref HashSet<DependencyObjectNode> objNodeRequirements, ref HashSet<DependencyNode> visitedNodes)
    {
        if (_node != null)
        {
            _node.GetObjectNodeDependencies(ref objNodeRequirements, ref visitedNodes);
        }
    }

    
}
