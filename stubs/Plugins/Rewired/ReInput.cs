// Stand-in for Rewired (Guavaman's input plug-in): ReInput, the entry point to players, controllers, maps and events.
// The devices are not rebuilt; the HOST (the start, a test) drives input through ReInput.Host:
//   DefineAction(id, name, categoryId, key, joystickElement, mouseElement)  an action and its default bindings (used to build maps)
//   SetPlayerCount(count)                       number of players, before first use (default 2; each starts with the keyboard, player 0 with the mouse too)
//   SetButton(playerId, action name or id, pressed, source)  an action's state for a player (source: the controller it comes from)
//   SetAxis(playerId, actionId, value, source)  an axis action's value for a player
//   SetElement(controller, elementId, value), SetKey(key, pressed)  raw device elements, seen by polling and GetAnyButtonDown
//   ConnectJoystick(name, hardwareTypeGuid), DisconnectJoystick(joystick)  raise the controller events
//   GetVibration(joystick, motor)               the motor level the game set, 0 once its duration has passed
// A state set by the host shows from the next frame (UnityEngine.Time.frameCount) on; Down/Up are true in that frame only.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rewired.Platforms;

namespace Rewired
{
    public static class ReInput
    {
        internal const int SystemPlayerId = 9999999;
        static readonly Dictionary<int, ActionInfo> s_Actions = new Dictionary<int, ActionInfo>();
        static int s_PlayerCount = 2;

        static ReInput()
        {
            EngineHost.Reseted += Reset;
        }

        /// <summary>
        /// Always true in this stub; in Rewired it stays false until the Input Manager has
        /// initialized.
        /// </summary>
        public static bool isReady => true;

        public static PlayerHelper players { get; private set; } = new PlayerHelper();

        public static ControllerHelper controllers { get; private set; } = new ControllerHelper();

        public static MappingHelper mapping { get; } = new MappingHelper();

        public static ConfigHelper configuration { get; private set; } = new ConfigHelper();

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;

        public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;

        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        static void Reset()
        {
            s_Actions.Clear();
            s_PlayerCount = 2;
            players = new PlayerHelper();
            controllers = new ControllerHelper();
            configuration = new ConfigHelper();
            ControllerConnectedEvent = ControllerPreDisconnectEvent = ControllerDisconnectedEvent = null;
        }

        internal static ActionInfo GetAction(int id)
        {
            if (!s_Actions.TryGetValue(id, out ActionInfo action))
            {
                s_Actions[id] = action = new ActionInfo { id = id, name = id.ToString() };
            }
            return action;
        }

        internal static ActionInfo FindAction(string name) => s_Actions.Values.FirstOrDefault(a => a.name == name);

        internal static IEnumerable<ActionInfo> Actions => s_Actions.Values.OrderBy(a => a.id);

        internal static IEnumerable<Player> AllPlayers => players.GetPlayers(true);

        internal sealed class ActionInfo
        {
            public int id, categoryId, joystickElement = -1, mouseElement = -1;
            public string name;
            public KeyCode key;

            public int Element(ControllerType type) => type == ControllerType.Keyboard ? (key == KeyCode.None ? -1 : (int)key) : type == ControllerType.Mouse ? mouseElement : joystickElement;
        }

        public sealed class PlayerHelper
        {
            readonly List<Player> m_Players = new List<Player>();
            Player m_System;

            void Ensure()
            {
                if (m_System != null)
                {
                    return;
                }
                m_System = new Player(SystemPlayerId, "SYSTEM");
                for (int i = 0; i < s_PlayerCount; i++)
                {
                    m_Players.Add(new Player(i, "Player" + i));
                    m_Players[i].controllers.AddController(controllers.Keyboard, false);
                }
                if (m_Players.Count > 0)
                {
                    m_Players[0].controllers.AddController(controllers.Mouse, false);
                }
            }

            public int playerCount
            {
                get
                {
                    Ensure();
                    return m_Players.Count;
                }
            }

            public IList<Player> Players
            {
                get
                {
                    Ensure();
                    return m_Players.AsReadOnly();
                }
            }

            public IList<Player> GetPlayers(bool includeSystemPlayer)
            {
                Ensure();
                var list = new List<Player>(m_Players);
                if (includeSystemPlayer)
                {
                    list.Add(m_System);
                }
                return list;
            }

            public Player GetPlayer(int playerId)
            {
                Ensure();
                return playerId == SystemPlayerId ? m_System : m_Players.Find(p => p.id == playerId);
            }

            public Player GetSystemPlayer()
            {
                Ensure();
                return m_System;
            }
        }

        public sealed class ControllerHelper
        {
            internal readonly List<Joystick> m_Joysticks = new List<Joystick>();
            readonly Dictionary<ControllerType, Controller> m_LastOfType = new Dictionary<ControllerType, Controller>();
            readonly List<KeyValuePair<Action<Controller>, ControllerType>> m_Listeners = new List<KeyValuePair<Action<Controller>, ControllerType>>();
            Controller m_LastActive;
            int m_NextJoystickId;

            public Keyboard Keyboard { get; } = new Keyboard();

            public Mouse Mouse { get; } = new Mouse();

            public IList<Joystick> Joysticks => m_Joysticks.AsReadOnly();

            public int joystickCount => m_Joysticks.Count;

            public Joystick GetJoystick(int joystickId) => m_Joysticks.Find(j => j.id == joystickId);

            public Controller GetLastActiveController() => m_LastActive ?? Keyboard;

            public Controller GetLastActiveController(ControllerType controllerType)
            {
                if (m_LastOfType.TryGetValue(controllerType, out Controller controller))
                {
                    return controller;
                }
                return controllerType == ControllerType.Keyboard ? Keyboard : controllerType == ControllerType.Mouse ? Mouse : (Controller)m_Joysticks.FirstOrDefault();
            }

            public void AddLastActiveControllerChangedDelegate(Action<Controller> callback, ControllerType controllerType)
            {
                m_Listeners.Add(new KeyValuePair<Action<Controller>, ControllerType>(callback, controllerType));
            }

            public void RemoveLastActiveControllerChangedDelegate(Action<Controller> callback, ControllerType controllerType)
            {
                m_Listeners.RemoveAll(l => l.Key == callback && l.Value == controllerType);
            }

            internal Controller Find(ControllerType type, int id) => type == ControllerType.Keyboard ? Keyboard : type == ControllerType.Mouse ? (Controller)Mouse : GetJoystick(id);

            internal Joystick Connect(string name, Guid guid)
            {
                var joystick = new Joystick(m_NextJoystickId++, name, guid);
                m_Joysticks.Add(joystick);
                return joystick;
            }

            internal void Disconnect(Joystick joystick)
            {
                m_Joysticks.Remove(joystick);
                if (m_LastOfType.TryGetValue(ControllerType.Joystick, out Controller last) && last == joystick)
                {
                    m_LastOfType.Remove(ControllerType.Joystick);
                }
                if (m_LastActive == joystick)
                {
                    m_LastActive = null;
                }
            }

            internal void MarkActive(Controller controller)
            {
                m_LastOfType[controller.type] = controller;
                if (m_LastActive == controller)
                {
                    return;
                }
                m_LastActive = controller;
                foreach (var listener in m_Listeners.ToArray())
                {
                    if (listener.Value == controller.type)
                    {
                        listener.Key(controller);
                    }
                }
            }
        }

        public sealed class MappingHelper
        {
            /// <summary>
            /// The hardware GUID is ignored here, so every joystick type gets the same map; Rewired
            /// returns the map defined for that hardware type.
            /// </summary>
            public JoystickMap GetJoystickMapInstance(Guid hardwareJoystickGuid, int categoryId, int layoutId)
            {
                return (JoystickMap)ControllerMap.CreateDefault(ControllerType.Joystick, 0, categoryId, layoutId);
            }

            /// <summary>
            /// behaviorId is ignored in this stub, which returns the player's single behavior;
            /// Rewired looks up the behavior with that id.
            /// </summary>
            public InputBehavior GetInputBehavior(int playerId, int behaviorId) => players.GetPlayer(playerId)?.m_Behavior;
        }

        public sealed class ConfigHelper
        {
            public WindowsStandalonePrimaryInputSource windowsStandalonePrimaryInputSource { get; set; }

            public bool enhancedDeviceSupport { get; set; }
        }

        public static class Host
        {
            public static void DefineAction(int id, string name, int categoryId = 0, KeyCode key = KeyCode.None, int joystickElement = -1, int mouseElement = -1)
            {
                ActionInfo action = GetAction(id);
                action.name = name;
                action.categoryId = categoryId;
                action.key = key;
                action.joystickElement = joystickElement;
                action.mouseElement = mouseElement;
                foreach (ControllerMap map in AllPlayers.SelectMany(p => p.controllers.maps.m_Maps).Where(m => m.m_CategoryId == categoryId && m.GetElementMapsWithAction(id).Length == 0))
                {
                    map.Add(id, action.Element(map.controllerType), AxisRange.Full, Pole.Positive);
                }
            }

            public static void SetPlayerCount(int count)
            {
                s_PlayerCount = count;
                players = new PlayerHelper();
            }

            public static void SetButton(int playerId, string action, bool pressed, Controller source = null)
            {
                ActionInfo info = FindAction(action) ?? throw new ArgumentException("Rewired: no action named " + action);
                SetButton(playerId, info.id, pressed, source);
            }

            public static void SetButton(int playerId, int actionId, bool pressed, Controller source = null) => SetAxis(playerId, actionId, pressed ? 1f : 0f, source);

            public static void SetAxis(int playerId, int actionId, float value, Controller source = null)
            {
                bool pressed = value != 0f;
                Player player = players.GetPlayer(playerId) ?? throw new ArgumentException("Rewired: no player " + playerId);
                GetAction(actionId);
                if (!player.m_Actions.TryGetValue(actionId, out Latch latch))
                {
                    player.m_Actions[actionId] = latch = new Latch();
                }
                latch.Set(value);
                if (pressed)
                {
                    latch.source = source ?? (Controller)player.controllers.Joysticks.FirstOrDefault() ?? controllers.Keyboard;
                    player.controllers.m_LastActive = latch.source;
                    controllers.MarkActive(latch.source);
                }
            }

            public static void SetElement(Controller controller, int elementId, float value)
            {
                if (!controller.m_Elements.TryGetValue(elementId, out Latch latch))
                {
                    controller.m_Elements[elementId] = latch = new Latch();
                }
                latch.Set(value);
                if (controller is Mouse mouse && mouse.IsAxis(elementId))
                {
                    mouse.m_LastAxisTime = Time.unscaledTime;
                }
                if (value != 0f)
                {
                    foreach (Player player in AllPlayers.Where(p => p.controllers.Has(controller)))
                    {
                        player.controllers.m_LastActive = controller;
                    }
                    controllers.MarkActive(controller);
                }
            }

            public static void SetKey(KeyCode key, bool pressed) => SetElement(controllers.Keyboard, (int)key, pressed ? 1f : 0f);

            public static Joystick ConnectJoystick(string name, Guid hardwareTypeGuid = default)
            {
                Joystick joystick = controllers.Connect(name, hardwareTypeGuid);
                ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(joystick));
                return joystick;
            }

            public static void DisconnectJoystick(Joystick joystick)
            {
                var args = new ControllerStatusChangedEventArgs(joystick);
                ControllerPreDisconnectEvent?.Invoke(args);
                foreach (Player player in AllPlayers)
                {
                    player.controllers.Remove(joystick);
                }
                controllers.Disconnect(joystick);
                ControllerDisconnectedEvent?.Invoke(args);
            }

            public static float GetVibration(Joystick joystick, int motor) => Time.unscaledTime < joystick.m_MotorEnd[motor] ? joystick.m_Motor[motor] : 0f;
        }
    }

    internal sealed class Latch
    {
        float m_Value, m_Prev, m_FixedTimeSet;
        internal int frame;
        internal Controller source;

        internal float value => Time.frameCount >= frame ? m_Value : m_Prev;

        // Read in a fixed step (Rewired updates in FixedUpdate too), a change shows at the first fixed step after it.
        bool changed => Time.inFixedTimeStep ? System.Math.Abs(Time.fixedTime - m_FixedTimeSet - Time.fixedDeltaTime) < Time.fixedDeltaTime / 2f : Time.frameCount == frame;

        internal bool down => changed && m_Value != 0f && m_Prev == 0f;

        internal bool up => changed && m_Value == 0f && m_Prev != 0f;

        internal void Set(float v)
        {
            float now = value;
            if (v == now && Time.frameCount >= frame)
            {
                return;
            }
            m_Prev = now;
            m_Value = v;
            frame = Time.frameCount + 1;
            m_FixedTimeSet = Time.fixedTime;
        }
    }

    public sealed class InputBehavior
    {
        public float buttonRepeatRate { get; set; } = 30f;

        internal float buttonRepeatDelay = 0f;
    }

    public sealed class ControllerStatusChangedEventArgs : EventArgs
    {
        internal ControllerStatusChangedEventArgs(Controller controller)
        {
            this.controller = controller;
        }

        public Controller controller { get; }

        public int controllerId => controller.id;

        public ControllerType controllerType => controller.type;
    }
}

namespace Rewired.Platforms
{
    public enum WindowsStandalonePrimaryInputSource
    {
        RawInput,
        DirectInput
    }
}

namespace Rewired.Integration.UnityUI
{
    public class RewiredStandaloneInputModule : UnityEngine.EventSystems.BaseInputModule
    {
        /// <summary>
        /// inputActionsPerSecond is never read in this stub, so a held direction moves only once;
        /// Rewired's module repeats moves at this rate while the direction is held, and also sends
        /// pointer events.
        /// </summary>
        public float inputActionsPerSecond { get; set; } = 10f;

        // Turns the players' UI actions (Rewired's default names) into move, submit and cancel events for the
        // selected object, once per press.
        public override void Process()
        {
            UnityEngine.EventSystems.EventSystem system = eventSystem;
            GameObject selected = system != null ? system.currentSelectedGameObject : null;
            if (selected == null)
            {
                return;
            }
            foreach (Player player in ReInput.players.Players)
            {
                float x = Axis(player, "UIHorizontal"), y = Axis(player, "UIVertical");
                if ((player.GetButtonDown("UIHorizontal") && x != 0f) || (player.GetButtonDown("UIVertical") && y != 0f))
                {
                    var move = new UnityEngine.EventSystems.AxisEventData(system);
                    move.moveDir = Mathf.Abs(x) >= Mathf.Abs(y) ? (x > 0f ? UnityEngine.EventSystems.MoveDirection.Right : UnityEngine.EventSystems.MoveDirection.Left)
                        : (y > 0f ? UnityEngine.EventSystems.MoveDirection.Up : UnityEngine.EventSystems.MoveDirection.Down);
                    UnityEngine.EventSystems.ExecuteEvents.Execute(selected, move, UnityEngine.EventSystems.ExecuteEvents.moveHandler);
                }
                if (player.GetButtonDown("UISubmit"))
                {
                    UnityEngine.EventSystems.ExecuteEvents.Execute(selected, new UnityEngine.EventSystems.BaseEventData(system), UnityEngine.EventSystems.ExecuteEvents.submitHandler);
                }
                if (player.GetButtonDown("UICancel"))
                {
                    UnityEngine.EventSystems.ExecuteEvents.Execute(selected, new UnityEngine.EventSystems.BaseEventData(system), UnityEngine.EventSystems.ExecuteEvents.cancelHandler);
                }
            }
        }

        static float Axis(Player player, string action) => ReInput.FindAction(action) is ReInput.ActionInfo info ? player.GetAxis(info.id) : 0f;
    }
}
