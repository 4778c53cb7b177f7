/*
 * Blocks a nav entity for a span of game time after a trigger event fires. Receiving the
 * configured event stamps the current game time into saved state. UpdateCooldownState recomputes
 * blocked when the component enables, when the nav system asks for an update, when the map opens
 * and when the cooldown is overridden. The trigger time persists through Serialize and
 * Deserialize, so a running cooldown survives a save and load.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;


    public class BlockableNavEntityCooldown : SerializableObject
    {
        [Serializable]
        public struct SaveTime
        {
            [SerializeField] public float lastTriggerTime;
        }
        [FormerlySerializedAs("_navEvent")] public BlockableNavEntity _navEntity;
        public GameEventType _triggerCooldownEvent;
        public bool _canTriggerCooldownWhenNotActive;

        [Tooltip("In game hours")]
        public float _cooldown;

        private SaveTime _save;

        void Reset()
        {
            // Editor reset hook: it picks the first NavEvent found on this object or its children
            // as the entity to block.
            _navEntity = GetComponentInChildren<NavEvent>();
        }

        void OnEnable()
        {
            GameUtil.NavSystem.NavSystemShouldUpdate += UpdateCooldownState;
            GameUtil.EventManager.SubscribeToEvent(_triggerCooldownEvent, OnCooldownEventReceived);
            GameUtil.EventManager.SubscribeToEvent(GameEventType.MAP_OPENED, OnMapOpened);

            // Recomputes right away so the blocked state is correct before any event arrives.
            UpdateCooldownState();
        }

        void OnDisable()
        {
            GameUtil.NavSystem.NavSystemShouldUpdate -= UpdateCooldownState;
            GameUtil.EventManager.UnsubscribeToEvent(_triggerCooldownEvent, OnCooldownEventReceived);
            GameUtil.EventManager.UnsubscribeToEvent(GameEventType.MAP_OPENED, OnMapOpened);
        }

        public void OnCooldownEventReceived(GameEventType gameEventType, IGameEventParams eventParams)
        {
            StartTriggerCooldown();
        }

        public void StartTriggerCooldown()
        {
            // An inactive entity ignores the trigger unless _canTriggerCooldownWhenNotActive is
            // set, and the stored time is left unchanged.
            if (_navEntity.isActive || _canTriggerCooldownWhenNotActive)
            {
                _save.lastTriggerTime = GameUtil.GetCurrentTime(TimeMode.GAME_TIME);
                UpdateCooldownState();
            }
        }

        private void OnMapOpened(GameEventType eventType, IGameEventParams param)
        {
            UpdateCooldownState();
        }

        public void UpdateCooldownState()
        {
            // The entity is blocked while elapsed game time is under _cooldown. For example,
            // triggered at 10 with a cooldown of 4, it stays blocked until time 14.
            _navEntity.blocked = GameUtil.GetCurrentTime(TimeMode.GAME_TIME) - _save.lastTriggerTime < _cooldown;
        }

        public void OverrideCooldownValue(float newCooldown)
        {
            _cooldown = newCooldown;
            UpdateCooldownState();
        }

        #region Serialization
        public override void Deserialize(byte[] data)
        {
            _save = DataSerializer.Deserialize<SaveTime>(data);

            // Zero or negative saved times are pushed to -1000 so a fresh save does not start
            // blocked. With a cooldown of 4 at time 0, the elapsed time 0 - (-1000) = 1000 is not
            // under 4.
            if (_save.lastTriggerTime <= 0f)
            {
                _save.lastTriggerTime = -1000f;
            }
        }

        public override void NewSerializable()
        {
            _save = new SaveTime();
            // Uses the same far-past value as Deserialize, so a new object starts unblocked.
            _save.lastTriggerTime = -1000f;
        }

        public override byte[] Serialize()
        {
            return DataSerializer.Serialize(_save);
        }
        #endregion
    }
