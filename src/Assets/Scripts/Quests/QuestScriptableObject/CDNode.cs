/*
 * Interface whose Resolve takes properties by in and writes conversations into a caller-owned
 * list.
 */
using System.Collections.Generic;
using UnityEngine;

public interface CDNode
{
    int Resolve(in List<string> properties, List<Conversation> output, CDSearchParameters parameters);
}
