/*
 * Activates one object per roll by walking a graph. The current edge lists the names of the
 * objects that may come next, and the chosen object's edge becomes the current one. _edges is
 * indexed in parallel with objectsToToggle and matched to it by object name.
 */
using UnityEngine;
using System.Collections.Generic;
public class RandomToggleExclusiveGraph : RandomToggle
{
    [Tooltip("Nodes must have same names as objects to toggle")]
    public List<Edge> _edges = new List<Edge>();
    Edge currentEdge;

    protected override void Start()
    {
        // Set before base.Start, so the first roll already follows the first object's links.
        currentEdge = _edges[0];
        base.Start();
    }

    protected override void ExecuteToggleInternal(float effectiveProbability)
    {
        if (Random.value <= effectiveProbability && objectsToToggle.Length > 0)
        {
            Node randomIndex = FindValidNode();
            for (int i = 0; i < objectsToToggle.Length; i++)
            {
                // If several objects share the chosen name, each one is activated and the last
                // one's edge becomes current.
                if (randomIndex.name == objectsToToggle[i].name)
                {
                    currentEdge = _edges[i];
                    objectsToToggle[i].SetActive(true);
                }
            }
        }
    }

    Node FindValidNode()
    {
        // Example: with objects A, B and C, and _edges[0] linking B and C, the first roll
        // activates B or C.
        int randomIndex = Random.Range(0, currentEdge._links.Count);
        return currentEdge._links[randomIndex];
    }

    [System.Serializable]
    public class Edge
    {
        public string edgeName;
        public List<Node> _links = new List<Node>();
    }

    [System.Serializable]
    public class Node
    {
        public string name = "Left";
    }
}
