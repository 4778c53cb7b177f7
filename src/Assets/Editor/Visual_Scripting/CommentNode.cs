/*
 * An xNode node that holds only a free-text comment, drawn grey.
 */
using UnityEngine;
using XNode;

[Node.NodeTint(155, 155, 155)]
[Node.NodeWidth(300)]
public class CommentNode : Node
{
    [TextArea(3, 5)]
    public string _comment;
}
