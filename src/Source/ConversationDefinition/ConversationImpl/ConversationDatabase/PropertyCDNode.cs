/*
 * Gates its subtree on a query word: with check true the word must be among the properties, with
 * check false it must be missing.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class PropertyCDNode : ParentCDNode
{
    public string property;
    public bool check;

    public override int Resolve(in List<string> properties, List<Conversation> output, CDSearchParameters parameters)
    {
        if (properties.Contains(property) == check)
        {
            return base.Resolve(properties, output, parameters);
        }
        return 0;
    }
}
