// Stand-in for Rewired's controllers (Rewired input plug-in): keyboard, mouse and joysticks whose elements ReInput.Host sets, with polling.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType
    {
        Keyboard = 0,
        Mouse = 1,
        Joystick = 2
    }

    public enum ControllerElementType
    {
        Axis = 0,
        Button = 1
    }

    public enum AxisRange
    {
        Full = 0,
        Positive = 1,
        Negative = 2
    }

    public enum Pole
    {
        Positive = 0,
        Negative = 1
    }

    public struct ControllerIdentifier
    {
        public ControllerType controllerType { get; internal set; }
    }

    public abstract class Controller
    {
        internal readonly Dictionary<int, Latch> m_Elements = new Dictionary<int, Latch>();

        internal Controller(ControllerType type, int id, string name, Guid hardwareTypeGuid)
        {
            this.type = type;
            this.id = id;
            this.name = name;
            this.hardwareTypeGuid = hardwareTypeGuid;
        }

        public int id { get; }

        public string name { get; }

        public ControllerType type { get; }

        public ControllerIdentifier identifier => new ControllerIdentifier { controllerType = type };

        public Guid hardwareTypeGuid { get; }

        public bool enabled { get; set; } = true;

        static readonly string[] s_MouseNames = { "Mouse Horizontal", "Mouse Vertical", "Mouse Wheel", "Left Mouse Button", "Right Mouse Button" };
        static readonly string[] s_JoystickNames = { "Left Stick X", "Left Stick Y", "Right Stick X", "Right Stick Y", "Left Trigger", "Right Trigger" };

        internal static bool IsAxis(ControllerType type, int elementId) => elementId >= 0 && elementId < (type == ControllerType.Mouse ? 3 : type == ControllerType.Joystick ? s_JoystickNames.Length : 0);

        internal static string ElementName(ControllerType type, int elementId)
        {
            switch (type)
            {
                case ControllerType.Keyboard:
                    return ((KeyCode)elementId).ToString();
                case ControllerType.Mouse:
                    return elementId < s_MouseNames.Length ? s_MouseNames[elementId] : "Mouse Button " + (elementId - 2);
                default:
                    return elementId < s_JoystickNames.Length ? s_JoystickNames[elementId] : "Button " + (elementId - s_JoystickNames.Length);
            }
        }

        internal bool IsAxis(int elementId) => IsAxis(type, elementId);

        public bool GetAnyButtonDown()
        {
            return m_Elements.Any(e => !IsAxis(e.Key) && e.Value.down) || ReInput.AllPlayers.Any(p => p.m_Actions.Values.Any(l => l.source == this && l.down));
        }

        internal IEnumerable<ControllerPollingInfo> Poll(bool? axes, bool downOnly)
        {
            foreach (var element in m_Elements.OrderBy(e => e.Key))
            {
                float value = element.Value.value;
                if ((axes == null || axes == IsAxis(element.Key)) && (downOnly ? element.Value.down : value != 0f))
                {
                    yield return new ControllerPollingInfo(this, element.Key, value);
                }
            }
        }
    }

    public sealed class Keyboard : Controller
    {
        internal Keyboard() : base(ControllerType.Keyboard, 0, "Keyboard", Guid.Empty)
        {
        }

        public IList<ControllerPollingInfo> PollForAllKeysDown() => Poll(false, true).ToList();

        public ControllerPollingInfo PollForFirstButtonDown() => Poll(false, true).FirstOrDefault();
    }

    public sealed class Mouse : Controller
    {
        internal double m_LastAxisTime;

        internal Mouse() : base(ControllerType.Mouse, 0, "Mouse", Guid.Empty)
        {
        }

        public ControllerPollingInfo PollForFirstElementDown() => Poll(null, true).FirstOrDefault();

        public ControllerPollingInfo PollForFirstButtonDown() => Poll(false, true).FirstOrDefault();

        public double GetLastTimeAnyAxisChanged() => m_LastAxisTime;
    }

    public sealed class Joystick : Controller
    {
        internal readonly float[] m_Motor = new float[2], m_MotorEnd = new float[2];

        internal Joystick(int id, string name, Guid hardwareTypeGuid) : base(ControllerType.Joystick, id, name, hardwareTypeGuid)
        {
        }

        public int templateCount => Templates.Count;

        /// <summary>
        /// Every joystick here has exactly one template, with the same fixed typeGuid; in Rewired
        /// the list depends on which templates the device supports.
        /// </summary>
        public IList<ControllerTemplate> Templates { get; } = new[] { new ControllerTemplate() };

        /// <summary>
        /// Always true here, whatever the device; Rewired reports whether the joystick's hardware
        /// can vibrate.
        /// </summary>
        public bool supportsVibration => true;

        public void SetVibration(float leftMotorLevel, float rightMotorLevel, float leftMotorDuration, float rightMotorDuration)
        {
            m_Motor[0] = leftMotorLevel;
            m_Motor[1] = rightMotorLevel;
            m_MotorEnd[0] = Time.unscaledTime + leftMotorDuration;
            m_MotorEnd[1] = Time.unscaledTime + rightMotorDuration;
        }

        public void StopVibration()
        {
            m_Motor[0] = m_Motor[1] = 0f;
        }

        public IEnumerable<ControllerPollingInfo> PollForAllElementsDown() => Poll(null, true).ToList();

        public IEnumerable<ControllerPollingInfo> PollForAllAxes() => Poll(true, false).ToList();
    }

    public sealed class ControllerTemplate
    {
        public Guid typeGuid { get; } = new Guid("83b427e4-086f-47f3-bb06-be266abd1ca5");
    }

    public struct ControllerPollingInfo
    {
        internal ControllerPollingInfo(Controller controller, int elementId, float value)
        {
            success = true;
            controllerType = controller.type;
            elementIdentifierId = elementId;
            elementIdentifier = Controller.ElementName(controller.type, elementId);
            elementType = controller.IsAxis(elementId) ? ControllerElementType.Axis : ControllerElementType.Button;
            axisPole = value < 0f ? Pole.Negative : Pole.Positive;
            keyboardKey = controller.type == ControllerType.Keyboard ? (KeyCode)elementId : KeyCode.None;
        }

        public bool success { get; }

        public ControllerType controllerType { get; }

        public int elementIdentifierId { get; }

        public string elementIdentifier { get; }

        public ControllerElementType elementType { get; }

        public Pole axisPole { get; }

        public KeyCode keyboardKey { get; }
    }
}
