/*
 * An xNode node that combines the DependencyNodes wired into its multi-connection "requirements"
 * input with OR, AND or COUNT logic. It renames itself after its logic type.
 * CalculateSmallestRequirements memoises, in _smallestRequirements, the smallest set of nodes
 * needed to satisfy this node: OR keeps the cheapest single branch, while AND and COUNT union
 * every input. AreRequirementsPossible checks whether the inputs can validate, and
 * AreRequirementsMetFromHashSet checks the logic against a given set of completed nodes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using XNode;

[Node.NodeWidth(90)]
[Node.NodeTint(255, 255, 0)]
public class DependencyLogicNode : DependencyNode
{
    [UnityEngine.SerializeField]
    [UnityEngine.HideInInspector]
    [XNode.Node.Input(XNode.Node.ShowBackingValue.Hide, XNode.Node.ConnectionType.Multiple)]
    private DependencyNode requirements;
    public enum LogicType { OR = 0, AND = 10, COUNT = 20 }
    public LogicType _type;
    /// <summary>
    /// Number of inputs that must pass for COUNT. The count is tested only after an input has been
    /// examined, so with no inputs COUNT returns false even when this is zero.
    /// </summary>
    public int _count;

    protected override void Awake()
    {
        // Runs OnValidate first so the node is named after its type before the base class
        // initialises.
        OnValidate();
        base.Awake();
    }

    protected override void OnValidate()
    {
        if (_type.ToString() != name)
        {
            name = _type.ToString();
        }

        base.OnValidate();
    }

    public override HashSet<DependencyNode> CalculateSmallestRequirements(ref HashSet<DependencyNode> visitedNodes)
    {
        // optimization to not do computation for already calculated nodes
        if (!visitedNodes.Contains(this)) { visitedNodes.Add(this); }
        else { return _smallestRequirements; }

        // Every finished set contains this node, so a non-empty set is taken as an earlier
        // completed result. The cache is not cleared anywhere in this class.
        if (_smallestRequirements.Count > 0)
        {
            return _smallestRequirements;
        }

        if (_type == LogicType.OR)
        {
            HashSet<DependencyNode> thisRequirements = null;
            int distance = 0;
            foreach (var node in GetInputValues("requirements", new DependencyNode[] { }))
            {
                if (node == null) { continue; }
                // Each branch is walked with its own copy of the visited set, so one branch's
                // visits cannot cut another branch short. Only the input itself and, later, the
                // winning set are added to the shared set.
                HashSet<DependencyNode> optimizationNodes = new HashSet<DependencyNode>(visitedNodes);
                HashSet<DependencyNode> otherRequirements = node.CalculateSmallestRequirements(ref optimizationNodes);
                if (!visitedNodes.Contains(node)) { visitedNodes.Add(node); }
                // An invalid or inactive input is penalised by 20000. For example, a valid active
                // branch with 5 nodes scores 5, while an inactive branch with 2 nodes scores
                // 20002, so the valid branch wins. Because the comparison is strict, ties keep the
                // earlier input.
                int nodeScore = node.isValid && node._isActive ? otherRequirements.Count : otherRequirements.Count + 20000;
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
        else
        {
            foreach (var node in GetInputValues("requirements", new DependencyNode[] { }))
            {
                // AND and COUNT both union the sets of every input through the shared visited set.
                // COUNT does not pick a cheapest subset here.
                _smallestRequirements.UnionWith(node.CalculateSmallestRequirements(ref visitedNodes));
            }
        }

        // Adding this node last makes the cached set non-empty, which is what the early return
        // above relies on.
        _smallestRequirements.Add(this);
        return _smallestRequirements;
    }

    protected override bool AreRequirementsPossible(HashSet<DependencyNode> visitedNodes = null)
    {
        if (_type == LogicType.AND)
        {
            return base.AreRequirementsPossible(visitedNodes);
        }
        else if (_type == LogicType.OR)
        {
            foreach (var node in GetInputValues("requirements", new DependencyNode[] { }))
            {
                // OR succeeds on the first input that validates. With no inputs it falls through
                // and returns false.
                if (node.ValidateRequirements(visitedNodes))
                {
                    return true;
                }
            }
        }
        else if (_type == LogicType.COUNT)
        {
            int count = 0;
            foreach (var node in GetInputValues("requirements", new DependencyNode[] { }))
            {
                if (node.ValidateRequirements(visitedNodes))
                {
                    count++;
                }

                // For example, with _count = 2 and inputs that pass, fail and pass, the method
                // returns true while examining the third input.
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
        DependencyNode[] reqs = GetInputValues("requirements", new DependencyNode[] { });
        // AND skips null entries, so an empty input list counts as met. OR with no inputs is not
        // met.
        if (_type == LogicType.AND)
        {
            foreach (var node in reqs)
            {
                if (node != null && !completeNodes.Contains(node))
                {
                    return false;
                }
            }

            return true;
        }
        else if (_type == LogicType.OR)
        {
            foreach (var node in reqs)
            {
                if (node != null && completeNodes.Contains(node))
                {
                    return true;
                }
            }

            return false;
        }
        else if (_type == LogicType.COUNT)
        {
            int count = 0;
            foreach (var node in reqs)
            {
                // COUNT ignores a connection to this node itself when tallying completed inputs.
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
        // Passes the shared sets on to each connected input, so all object-node dependencies
        // collect into one result.
        foreach (var node in GetInputValues("requirements", new DependencyNode[] { }))
        {
            if (node != null)
            {
                node.GetObjectNodeDependencies(ref objNodeRequirements, ref visitedNodes);
            }
        }
    }
}
