// Stand-in for Rewired's maps (Rewired input plug-in): controller maps of action element maps, built from the actions the host
// defined (ReInput.Host.DefineAction; an action without a default binding gets an element map with element -1), edited by
// element assignments, saved to and loaded from XML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Rewired
{
    /// <summary>
    /// Only None is defined here, while Rewired's flags also name modifier keys.
    /// </summary>
    [Flags]
    public enum ModifierKeyFlags
    {
        None = 0
    }

    public enum ElementAssignmentType
    {
        KeyboardKey,
        Button,
        Axis
    }

    public enum ControllerTemplateElementType
    {
        Axis,
        Button
    }

    public class ControllerMap
    {
        internal readonly List<ActionElementMap> m_Elements = new List<ActionElementMap>();
        internal int m_ControllerId, m_CategoryId, m_LayoutId, m_NextId;
        internal bool m_Enabled = true;

        public ControllerType controllerType { get; private set; }

        public int elementMapCount => m_Elements.Count;

        internal static ControllerMap Create(ControllerType type, int controllerId, int categoryId, int layoutId)
        {
            ControllerMap map = type == ControllerType.Keyboard ? new KeyboardMap() : type == ControllerType.Mouse ? new MouseMap() : (ControllerMap)new JoystickMap();
            map.controllerType = type;
            map.m_ControllerId = controllerId;
            map.m_CategoryId = categoryId;
            map.m_LayoutId = layoutId;
            return map;
        }

        internal static ControllerMap CreateDefault(ControllerType type, int controllerId, int categoryId, int layoutId)
        {
            ControllerMap map = Create(type, controllerId, categoryId, layoutId);
            foreach (ReInput.ActionInfo action in ReInput.Actions.Where(a => a.categoryId == categoryId))
            {
                map.Add(action.id, action.Element(type), AxisRange.Full, Pole.Positive);
            }
            return map;
        }

        internal ActionElementMap Add(int actionId, int elementId, AxisRange axisRange, Pole axisContribution, int id = -1)
        {
            var element = new ActionElementMap(actionId, ControllerElementType.Button, elementId) { controllerMap = this, id = id < 0 ? m_NextId : id, axisRange = axisRange, axisContribution = axisContribution };
            m_NextId = Math.Max(m_NextId, element.id + 1);
            m_Elements.Add(element);
            return element;
        }

        internal ControllerMap Clone(int controllerId)
        {
            ControllerMap map = Create(controllerType, controllerId, m_CategoryId, m_LayoutId);
            m_Elements.ForEach(e => map.Add(e.actionId, e.elementIdentifierId, e.axisRange, e.axisContribution, e.id));
            return map;
        }

        public ActionElementMap[] GetElementMapsWithAction(int actionId) => m_Elements.Where(e => e.actionId == actionId).ToArray();

        public int GetElementMapsWithAction(int actionId, List<ActionElementMap> results)
        {
            ActionElementMap[] found = GetElementMapsWithAction(actionId);
            results.AddRange(found);
            return found.Length;
        }

        public ActionElementMap[] GetButtonMapsWithAction(int actionId) => m_Elements.Where(e => e.actionId == actionId && e.elementType == ControllerElementType.Button).ToArray();

        public bool DeleteElementMap(int elementMapId) => m_Elements.RemoveAll(e => e.id == elementMapId) > 0;

        public bool ReplaceOrCreateElementMap(ElementAssignment assignment)
        {
            ActionElementMap element = m_Elements.Find(e => e.id == assignment.elementMapId) ?? Add(assignment.actionId, -1, AxisRange.Full, Pole.Positive);
            element.actionId = assignment.actionId;
            element.elementIdentifierId = assignment.keyboardKey != KeyCode.None ? (int)assignment.keyboardKey : assignment.elementIdentifierId;
            element.axisRange = assignment.axisRange;
            element.axisContribution = assignment.axisContribution;
            return true;
        }

        public IEnumerable<ElementAssignmentConflictInfo> ElementAssignmentConflicts(ElementAssignmentConflictCheck conflictCheck)
        {
            int elementId = conflictCheck.m_Assignment.keyboardKey != KeyCode.None ? (int)conflictCheck.m_Assignment.keyboardKey : conflictCheck.m_Assignment.elementIdentifierId;
            AxisRange range = conflictCheck.m_Assignment.axisRange;
            return m_Elements.Where(e => e.id != conflictCheck.m_Assignment.elementMapId && e.elementIdentifierId == elementId && (range == AxisRange.Full || e.axisRange == AxisRange.Full || range == e.axisRange))
                .Select(e => new ElementAssignmentConflictInfo(e.actionId, e.id)).ToList();
        }

        /// <summary>
        /// templateGuid is ignored here, and the result is only a copy of this map's element maps;
        /// Rewired maps the elements onto those of the given template.
        /// </summary>
        public ControllerTemplateMap ToControllerTemplateMap(Guid templateGuid) => new ControllerTemplateMap(Clone(m_ControllerId));

        public string ToXmlString()
        {
            var root = new XElement("ControllerMap", new XAttribute("type", controllerType), new XAttribute("category", m_CategoryId), new XAttribute("layout", m_LayoutId));
            foreach (ActionElementMap e in m_Elements)
            {
                root.Add(new XElement("ActionElementMap", new XAttribute("id", e.id), new XAttribute("action", e.actionId), new XAttribute("element", e.elementIdentifierId), new XAttribute("range", e.axisRange), new XAttribute("contribution", e.axisContribution)));
            }
            return root.ToString(SaveOptions.DisableFormatting);
        }

        internal static ControllerMap FromXml(string xml)
        {
            try
            {
                XElement root = XElement.Parse(xml);
                ControllerMap map = Create((ControllerType)Enum.Parse(typeof(ControllerType), (string)root.Attribute("type")), 0, (int)root.Attribute("category"), (int)root.Attribute("layout"));
                foreach (XElement e in root.Elements("ActionElementMap"))
                {
                    map.Add((int)e.Attribute("action"), (int)e.Attribute("element"), (AxisRange)Enum.Parse(typeof(AxisRange), (string)e.Attribute("range")), (Pole)Enum.Parse(typeof(Pole), (string)e.Attribute("contribution")), (int)e.Attribute("id"));
                }
                return map;
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is System.Xml.XmlException || ex is NullReferenceException)
            {
                return null;
            }
        }
    }

    public sealed class KeyboardMap : ControllerMap
    {
    }

    public sealed class MouseMap : ControllerMap
    {
    }

    public sealed class JoystickMap : ControllerMap
    {
    }

    public class ActionElementMap
    {
        ControllerElementType m_ElementType;

        public ActionElementMap(int actionId, ControllerElementType elementType, int elementIdentifierId)
        {
            this.actionId = actionId;
            m_ElementType = elementType;
            this.elementIdentifierId = elementIdentifierId;
        }

        public int id { get; internal set; }

        public int actionId { get; internal set; }

        public int elementIdentifierId { get; internal set; }

        public AxisRange axisRange { get; internal set; }

        public Pole axisContribution { get; internal set; }

        public ControllerMap controllerMap { get; internal set; }

        public ControllerElementType elementType => controllerMap == null ? m_ElementType : Controller.IsAxis(controllerMap.controllerType, elementIdentifierId) ? ControllerElementType.Axis : ControllerElementType.Button;

        public KeyCode keyCode => controllerMap?.controllerType == ControllerType.Keyboard && elementIdentifierId > 0 ? (KeyCode)elementIdentifierId : KeyCode.None;

        public KeyCode keyboardKeyCode => keyCode;

        public string elementIdentifierName
        {
            get
            {
                if (controllerMap == null || elementIdentifierId < 0)
                {
                    return string.Empty;
                }
                string name = Controller.ElementName(controllerMap.controllerType, elementIdentifierId);
                return elementType == ControllerElementType.Button || axisRange == AxisRange.Full ? name : name + (axisRange == AxisRange.Positive ? " +" : " -");
            }
        }
    }

    public struct ElementAssignment
    {
        /// <summary>
        /// modifierKeyFlags is ignored here, so no modifier is ever stored, whereas Rewired keeps
        /// the modifier keys with the assignment.
        /// </summary>
        public ElementAssignment(KeyCode keyboardKey, ModifierKeyFlags modifierKeyFlags, int actionId, Pole axisContribution) : this(ElementAssignmentType.KeyboardKey, (int)keyboardKey, AxisRange.Full, actionId, axisContribution)
        {
            this.keyboardKey = keyboardKey;
        }

        public ElementAssignment(int elementIdentifierId, AxisRange axisRange, int actionId, Pole axisContribution) : this(ElementAssignmentType.Axis, elementIdentifierId, axisRange, actionId, axisContribution)
        {
        }

        public ElementAssignment(int elementIdentifierId, int actionId, Pole axisContribution) : this(ElementAssignmentType.Button, elementIdentifierId, AxisRange.Full, actionId, axisContribution)
        {
        }

        ElementAssignment(ElementAssignmentType type, int elementIdentifierId, AxisRange axisRange, int actionId, Pole axisContribution)
        {
            this.type = type;
            this.elementIdentifierId = elementIdentifierId;
            this.axisRange = axisRange;
            this.actionId = actionId;
            this.axisContribution = axisContribution;
            keyboardKey = KeyCode.None;
            elementMapId = -1;
        }

        public ElementAssignmentType type;
        public int elementIdentifierId;
        public AxisRange axisRange;
        public KeyCode keyboardKey;
        public int actionId;
        public Pole axisContribution;
        public int elementMapId;

        public ElementAssignmentConflictCheck ToElementAssignmentConflictCheck() => new ElementAssignmentConflictCheck { m_Assignment = this };
    }

    public struct ElementAssignmentConflictCheck
    {
        internal ElementAssignment m_Assignment;
    }

    public struct ElementAssignmentConflictInfo
    {
        internal ElementAssignmentConflictInfo(int actionId, int elementMapId)
        {
            this.actionId = actionId;
            this.elementMapId = elementMapId;
        }

        public int actionId { get; }

        public int elementMapId { get; }
    }

    public sealed class ControllerTemplateMap
    {
        readonly ControllerMap m_Map;

        internal ControllerTemplateMap(ControllerMap map)
        {
            m_Map = map;
        }

        public IList<ControllerTemplateActionElementMap> ElementMaps => m_Map.m_Elements.Select(e => e.elementType == ControllerElementType.Axis
            ? (ControllerTemplateActionElementMap)new ControllerTemplateActionAxisMap(e) : new ControllerTemplateActionButtonMap(e)).ToList();

        public string ToXmlString() => m_Map.ToXmlString();

        public static ControllerTemplateMap FromXml(string xml)
        {
            ControllerMap map = ControllerMap.FromXml(xml);
            return map == null ? null : new ControllerTemplateMap(map);
        }

        /// <summary>
        /// Element ids are copied unchanged into a map for the joystick; Rewired translates
        /// template elements into the joystick's own hardware elements.
        /// </summary>
        public ControllerMap ToControllerMap(Joystick joystick) => m_Map.Clone(joystick.id);
    }

    public abstract class ControllerTemplateActionElementMap
    {
        internal ControllerTemplateActionElementMap(ActionElementMap map, ControllerTemplateElementType elementType)
        {
            actionId = map.actionId;
            elementIdentifierId = map.elementIdentifierId;
            axisContribution = map.axisContribution;
            this.elementType = elementType;
        }

        public int actionId { get; }

        public int elementIdentifierId { get; }

        public ControllerTemplateElementType elementType { get; }

        public Pole axisContribution { get; }
    }

    public sealed class ControllerTemplateActionButtonMap : ControllerTemplateActionElementMap
    {
        internal ControllerTemplateActionButtonMap(ActionElementMap map) : base(map, ControllerTemplateElementType.Button)
        {
        }
    }

    public sealed class ControllerTemplateActionAxisMap : ControllerTemplateActionElementMap
    {
        internal ControllerTemplateActionAxisMap(ActionElementMap map) : base(map, ControllerTemplateElementType.Axis)
        {
        }
    }
}

namespace Rewired.Data.Mapping
{
    public class HardwareJoystickMap : ScriptableObject
    {
        public Guid Guid { get; set; }
    }

    public class HardwareJoystickTemplateMap : ScriptableObject
    {
        public Guid Guid { get; set; }
    }
}
