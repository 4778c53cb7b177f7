// Stand-in for Rewired.Player (Rewired input plug-in): a player's actions (set by ReInput.Host), its controllers and maps.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public class Player
    {
        internal readonly Dictionary<int, Latch> m_Actions = new Dictionary<int, Latch>();
        internal readonly InputBehavior m_Behavior = new InputBehavior();

        internal Player(int id, string name)
        {
            this.id = id;
            this.name = name;
            controllers = new ControllerHelper(this);
        }

        public int id { get; }

        public string name { get; }

        public ControllerHelper controllers { get; }

        Latch Read(int actionId)
        {
            return m_Actions.TryGetValue(actionId, out Latch latch) && controllers.maps.Readable(ReInput.GetAction(actionId).categoryId) ? latch : null;
        }

        public bool GetButtonDown(int actionId) => Read(actionId)?.down == true;

        public bool GetButton(int actionId) => (Read(actionId)?.value ?? 0f) != 0f;

        public bool GetButtonUp(int actionId) => Read(actionId)?.up == true;

        public float GetAxis(int actionId) => Read(actionId)?.value ?? 0f;

        public bool GetButtonDown(string actionName) => ReInput.FindAction(actionName) is ReInput.ActionInfo action && GetButtonDown(action.id);

        public bool GetButtonRepeating(string actionName)
        {
            Latch latch = ReInput.FindAction(actionName) is ReInput.ActionInfo action ? Read(action.id) : null;
            if (latch == null || latch.value == 0f)
            {
                return false;
            }
            int held = Time.frameCount - latch.frame;
            if (held == 0)
            {
                return latch.down;
            }
            float dt = EngineHost.FrameTime;
            int delay = Mathf.RoundToInt(m_Behavior.buttonRepeatDelay / dt);
            int step = Math.Max(1, Mathf.RoundToInt(1f / (m_Behavior.buttonRepeatRate * dt)));
            return held > 0 && held >= delay && (held - delay) % step == 0;
        }

        public bool GetAnyButton() => m_Actions.Keys.Any(a => Read(a)?.value > 0f);

        public bool GetAnyButtonDown() => m_Actions.Keys.Any(a => Read(a)?.down == true);

        /// <summary>
        /// The list holds at most one source here, taken from the action's latch, whereas Rewired
        /// lists every controller element that currently contributes to the action.
        /// </summary>
        public IList<InputActionSourceData> GetCurrentInputSources(int actionId)
        {
            var list = new List<InputActionSourceData>();
            Latch latch = Read(actionId);
            if (latch != null && latch.value != 0f && latch.source != null)
            {
                list.Add(new InputActionSourceData(latch.source));
            }
            return list;
        }

        public sealed class ControllerHelper
        {
            readonly Player m_Player;
            readonly List<Controller> m_Controllers = new List<Controller>();
            internal Controller m_LastActive;

            internal ControllerHelper(Player player)
            {
                m_Player = player;
                maps = new MapHelper(this);
            }

            public MapHelper maps { get; }

            public bool hasKeyboard => Has(ReInput.controllers.Keyboard);

            public bool hasMouse
            {
                get => Has(ReInput.controllers.Mouse);
                set
                {
                    if (value)
                    {
                        AddController(ReInput.controllers.Mouse, false);
                    }
                    else
                    {
                        Remove(ReInput.controllers.Mouse);
                    }
                }
            }

            public Keyboard Keyboard => ReInput.controllers.Keyboard;

            public IList<Joystick> Joysticks => m_Controllers.OfType<Joystick>().ToList().AsReadOnly();

            public int joystickCount => m_Controllers.OfType<Joystick>().Count();

            internal bool Has(Controller controller) => m_Controllers.Contains(controller);

            internal IEnumerable<Controller> All => m_Controllers;

            public void AddController(Controller controller, bool removeFromOtherPlayers)
            {
                if (controller == null)
                {
                    return;
                }
                if (removeFromOtherPlayers)
                {
                    foreach (Player other in ReInput.AllPlayers.Where(p => p != m_Player))
                    {
                        other.controllers.Remove(controller);
                    }
                }
                if (!Has(controller))
                {
                    m_Controllers.Add(controller);
                    maps.LoadDefaults(controller);
                }
            }

            public void AddController(ControllerType controllerType, int controllerId, bool removeFromOtherPlayers)
            {
                AddController(ReInput.controllers.Find(controllerType, controllerId), removeFromOtherPlayers);
            }

            public void RemoveController(ControllerType controllerType, int controllerId) => Remove(ReInput.controllers.Find(controllerType, controllerId));

            internal void Remove(Controller controller)
            {
                if (controller != null && m_Controllers.Remove(controller))
                {
                    maps.m_Maps.RemoveAll(m => m.controllerType == controller.type && m.m_ControllerId == controller.id);
                    if (m_LastActive == controller)
                    {
                        m_LastActive = null;
                    }
                }
            }

            public void ClearAllControllers()
            {
                foreach (Controller controller in m_Controllers.ToArray())
                {
                    Remove(controller);
                }
            }

            public bool ContainsController(ControllerType controllerType, int controllerId) => m_Controllers.Any(c => c.type == controllerType && c.id == controllerId);

            public T GetController<T>(int controllerId) where T : Controller => m_Controllers.OfType<T>().FirstOrDefault(c => c.id == controllerId);

            public Controller GetLastActiveController()
            {
                if (m_LastActive != null && Has(m_LastActive))
                {
                    return m_LastActive;
                }
                return hasKeyboard ? ReInput.controllers.Keyboard : m_Controllers.FirstOrDefault();
            }

            public sealed class MapHelper
            {
                readonly ControllerHelper m_Owner;
                internal readonly List<ControllerMap> m_Maps = new List<ControllerMap>();

                internal MapHelper(ControllerHelper owner)
                {
                    m_Owner = owner;
                }

                IEnumerable<ControllerMap> Of(ControllerType type, int controllerId) => m_Maps.Where(m => m.controllerType == type && m.m_ControllerId == controllerId);

                internal bool Readable(int categoryId)
                {
                    var inCategory = m_Maps.Where(m => m.m_CategoryId == categoryId).ToList();
                    return inCategory.Count == 0 || inCategory.Any(m => m.m_Enabled);
                }

                internal void LoadDefaults(Controller controller)
                {
                    if (Of(controller.type, controller.id).Any())
                    {
                        return;
                    }
                    foreach (int category in ReInput.Actions.Select(a => a.categoryId).Append(0).Distinct())
                    {
                        m_Maps.Add(ControllerMap.CreateDefault(controller.type, controller.id, category, 0));
                    }
                }

                void Put(ControllerMap map)
                {
                    m_Maps.RemoveAll(m => m.controllerType == map.controllerType && m.m_ControllerId == map.m_ControllerId && m.m_CategoryId == map.m_CategoryId && m.m_LayoutId == map.m_LayoutId);
                    m_Maps.Add(map);
                }

                public ControllerMap GetFirstMapInCategory(ControllerType controllerType, int controllerId, int categoryId) => Of(controllerType, controllerId).FirstOrDefault(m => m.m_CategoryId == categoryId);

                public ControllerMap GetFirstMapInCategory(Controller controller, int categoryId) => GetFirstMapInCategory(controller.type, controller.id, categoryId);

                public ControllerMap GetMap(ControllerType controllerType, int controllerId, int categoryId, int layoutId) => Of(controllerType, controllerId).FirstOrDefault(m => m.m_CategoryId == categoryId && m.m_LayoutId == layoutId);

                public bool RemoveMap(ControllerType controllerType, int controllerId, int categoryId, int layoutId) => m_Maps.Remove(GetMap(controllerType, controllerId, categoryId, layoutId));

                /// <summary>
                /// userAssignableOnly is ignored, so every map of the type in the layout is removed
                /// for all controllers; Rewired with true keeps the maps that are not
                /// user-assignable.
                /// </summary>
                public void ClearMapsInLayout(ControllerType controllerType, int layoutId, bool userAssignableOnly) => m_Maps.RemoveAll(m => m.controllerType == controllerType && m.m_LayoutId == layoutId);

                public void LoadMap(ControllerType controllerType, int controllerId, int categoryId, int layoutId, bool startEnabled)
                {
                    ControllerMap map = ControllerMap.CreateDefault(controllerType, controllerId, categoryId, layoutId);
                    map.m_Enabled = startEnabled;
                    Put(map);
                }

                public void LoadDefaultMaps(ControllerType controllerType)
                {
                    foreach (Controller controller in m_Owner.All.Where(c => c.type == controllerType))
                    {
                        m_Maps.RemoveAll(m => m.controllerType == controllerType && m.m_ControllerId == controller.id);
                        LoadDefaults(controller);
                    }
                }

                public void AddMap(Controller controller, ControllerMap map)
                {
                    map.m_ControllerId = controller.id;
                    Put(map);
                }

                public void AddMapFromXml(ControllerType controllerType, int controllerId, string xml)
                {
                    ControllerMap map = ControllerMap.FromXml(xml);
                    if (map != null && map.controllerType == controllerType)
                    {
                        map.m_ControllerId = controllerId;
                        Put(map);
                    }
                }

                public void SetMapsEnabled(bool state, int categoryId) => m_Maps.Where(m => m.m_CategoryId == categoryId).ToList().ForEach(m => m.m_Enabled = state);

                public void SetAllMapsEnabled(bool state, ControllerType controllerType, int controllerId) => Of(controllerType, controllerId).ToList().ForEach(m => m.m_Enabled = state);

                IEnumerable<ActionElementMap> WithAction(IEnumerable<ControllerMap> maps, int actionId, bool skipDisabledMaps)
                {
                    return maps.Where(m => m.m_Enabled || !skipDisabledMaps).SelectMany(m => m.GetElementMapsWithAction(actionId));
                }

                public ActionElementMap GetFirstElementMapWithAction(Controller controller, int actionId, bool skipDisabledMaps) => WithAction(Of(controller.type, controller.id), actionId, skipDisabledMaps).FirstOrDefault();

                public ActionElementMap GetFirstElementMapWithAction(ControllerType controllerType, int actionId, bool skipDisabledMaps) => WithAction(m_Maps.Where(m => m.controllerType == controllerType), actionId, skipDisabledMaps).FirstOrDefault();

                public int GetElementMapsWithAction(Controller controller, int actionId, bool skipDisabledMaps, List<ActionElementMap> results)
                {
                    int count = results.Count;
                    results.AddRange(WithAction(Of(controller.type, controller.id), actionId, skipDisabledMaps));
                    return results.Count - count;
                }
            }
        }
    }

    public struct InputActionSourceData
    {
        internal InputActionSourceData(Controller controller)
        {
            this.controller = controller;
        }

        public Controller controller { get; }

        public ControllerType controllerType => controller.type;
    }
}
