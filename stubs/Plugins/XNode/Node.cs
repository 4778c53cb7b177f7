// Stand-in for xNode (Siccity's node graph plug-in, namespace XNode): nodes whose [Input]/[Output] fields become ports, ports
// with real connections, and graphs. The host builds a graph with NodeGraph.AddNode<T>() and wires it with NodePort.Connect.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace XNode
{
    public abstract class Node : ScriptableObject
    {
        public NodeGraph graph;
        [NonSerialized]
        Dictionary<string, NodePort> m_Ports;

        public enum ShowBackingValue
        {
            Never,
            Unconnected,
            Hide
        }

        public enum ConnectionType
        {
            Multiple,
            Override
        }

        public enum TypeConstraint
        {
            None
        }

        internal Dictionary<string, NodePort> Ports
        {
            get
            {
                if (m_Ports == null)
                {
                    m_Ports = new Dictionary<string, NodePort>();
                    for (Type t = GetType(); t != typeof(Node); t = t.BaseType)
                    {
                        foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            InputAttribute input = f.GetCustomAttribute<InputAttribute>();
                            OutputAttribute output = f.GetCustomAttribute<OutputAttribute>();
                            if ((input != null || output != null) && !m_Ports.ContainsKey(f.Name))
                            {
                                m_Ports[f.Name] = new NodePort(this, f.Name, f.FieldType, input != null ? NodePort.IO.Input : NodePort.IO.Output, input?.connectionType ?? output.connectionType);
                            }
                        }
                    }
                }
                return m_Ports;
            }
        }

        public NodePort GetPort(string fieldName) => Ports.TryGetValue(fieldName, out NodePort port) ? port : null;

        public T[] GetInputValues<T>(string fieldName, params T[] fallback)
        {
            NodePort port = GetPort(fieldName);
            return port != null && port.IsConnected ? port.GetConnections().Select(p => p.GetOutputValue() is T value ? value : default).ToArray() : fallback;
        }

        public virtual object GetValue(NodePort port)
        {
            Debug.LogWarning("No GetValue(NodePort port) override defined for " + GetType());
            return null;
        }

        public virtual void OnCreateConnection(NodePort from, NodePort to)
        {
        }

        public virtual void OnRemoveConnection(NodePort port)
        {
        }

        public virtual void OnCreate()
        {
        }

        public virtual void OnDestroy()
        {
        }

        [AttributeUsage(AttributeTargets.Field)]
        public class InputAttribute : Attribute
        {
            public ShowBackingValue backingValue;
            public ConnectionType connectionType;

            /// <summary>
            /// typeConstraint and dynamicPortList are dropped here, although xNode keeps both. So
            /// this stub never checks port types on Connect and has no dynamic port lists.
            /// </summary>
            public InputAttribute(ShowBackingValue backingValue = ShowBackingValue.Unconnected, ConnectionType connectionType = ConnectionType.Multiple, TypeConstraint typeConstraint = TypeConstraint.None, bool dynamicPortList = false)
            {
                this.backingValue = backingValue;
                this.connectionType = connectionType;
            }
        }

        [AttributeUsage(AttributeTargets.Field)]
        public class OutputAttribute : Attribute
        {
            public ShowBackingValue backingValue;
            public ConnectionType connectionType;

            public OutputAttribute(ShowBackingValue backingValue = ShowBackingValue.Never, ConnectionType connectionType = ConnectionType.Multiple, bool dynamicPortList = false)
            {
                this.backingValue = backingValue;
                this.connectionType = connectionType;
            }
        }

        [AttributeUsage(AttributeTargets.Class)]
        public class NodeTintAttribute : Attribute
        {
            public Color color;

            public NodeTintAttribute(byte r, byte g, byte b)
            {
                color = new Color32(r, g, b, byte.MaxValue);
            }
        }

        [AttributeUsage(AttributeTargets.Class)]
        public class NodeWidthAttribute : Attribute
        {
            public int width;

            public NodeWidthAttribute(int width)
            {
                this.width = width;
            }
        }

        [AttributeUsage(AttributeTargets.Class)]
        public class NodeAutoRenameAttribute : Attribute
        {
        }
    }

    public class NodePort
    {
        readonly List<NodePort> m_Connections = new List<NodePort>();
        readonly Node.ConnectionType m_ConnectionType;

        public enum IO
        {
            Input,
            Output
        }

        internal NodePort(Node node, string fieldName, Type valueType, IO direction, Node.ConnectionType connectionType)
        {
            this.node = node;
            this.fieldName = fieldName;
            ValueType = valueType;
            this.direction = direction;
            m_ConnectionType = connectionType;
        }

        public Node node { get; }

        public string fieldName { get; }

        public Type ValueType { get; }

        public IO direction { get; }

        public bool IsConnected => m_Connections.Count > 0;

        public List<NodePort> GetConnections() => new List<NodePort>(m_Connections);

        public object GetOutputValue() => direction == IO.Output ? node.GetValue(this) : null;

        public void Connect(NodePort port)
        {
            // A null, self, same-direction or already existing link returns silently here, where
            // xNode logs a warning for each case.
            if (port == null || port == this || port.direction == direction || m_Connections.Contains(port))
            {
                return;
            }
            if (m_ConnectionType == Node.ConnectionType.Override)
            {
                ClearConnections();
            }
            if (port.m_ConnectionType == Node.ConnectionType.Override)
            {
                port.ClearConnections();
            }
            m_Connections.Add(port);
            port.m_Connections.Add(this);
            node.OnCreateConnection(this, port);
            port.node.OnCreateConnection(this, port);
        }

        public void Disconnect(NodePort port)
        {
            if (m_Connections.Remove(port))
            {
                port.m_Connections.Remove(this);
                node.OnRemoveConnection(this);
                port.node.OnRemoveConnection(port);
            }
        }

        public void ClearConnections()
        {
            foreach (NodePort port in m_Connections.ToArray())
            {
                Disconnect(port);
            }
        }
    }

    public abstract class NodeGraph : ScriptableObject
    {
        public List<Node> nodes = new List<Node>();

        public T AddNode<T>() where T : Node => (T)AddNode(typeof(T));

        public Node AddNode(Type type)
        {
            var node = (Node)CreateInstance(type);
            node.name = type.Name;
            node.graph = this;
            nodes.Add(node);
            node.OnCreate();
            return node;
        }

        public void RemoveNode(Node node)
        {
            // The node's connections are cleared only if it was in the list, and the node object
            // stays alive afterwards. xNode clears connections in every case and also destroys the
            // node in play mode.
            if (nodes.Remove(node))
            {
                foreach (NodePort port in node.Ports.Values)
                {
                    port.ClearConnections();
                }
            }
        }
    }
}
