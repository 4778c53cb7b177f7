using UnityEngine;
using XNode;

[Node.NodeWidth(360)]
[Node.NodeTint(153, 217, 234)]
public abstract class BaseQuestEffect : Node
{
    [Output(connectionType = ConnectionType.Multiple), SerializeField, HideInInspector] private BaseQuestEffect self; //effect should use other named variable than self.

    /// <summary>
    /// The output value is the effect itself, which is what BaseQuest reads from its effects port.
    /// </summary>
    public override object GetValue(NodePort port)
    {
        return this;
    }
}
