// Stand-in for the Input System's PlayerInput: enables its actions while enabled and passes their callbacks to onActionTriggered and actionEvents.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.InputSystem
{
    public enum PlayerNotifications { SendMessages, BroadcastMessages, InvokeUnityEvents, InvokeCSharpEvents }

    public class PlayerInput : MonoBehaviour
    {
        [Serializable]
        public class ActionEvent : UnityEvent<InputAction.CallbackContext>
        {
            public string actionId;
            public string actionName;
            public ActionEvent() { }
            public ActionEvent(InputAction action)
            {
                actionId = action.id.ToString();
                actionName = action.ToString();
            }
            public ActionEvent(Guid actionGUID, string name = null) { actionId = actionGUID.ToString(); actionName = name; }

            internal bool Matches(InputAction a)
            {
                if (actionId == a.id.ToString()) return true;
                string n = actionName?.Split('[')[0];
                return !string.IsNullOrEmpty(n) && (string.Equals(n, a.ToString(), StringComparison.OrdinalIgnoreCase) || string.Equals(n, a.name, StringComparison.OrdinalIgnoreCase));
            }
        }

        [SerializeField] InputActionAsset m_Actions;
        [SerializeField] string m_DefaultActionMap;
        [SerializeField] PlayerNotifications m_NotificationBehavior = PlayerNotifications.InvokeUnityEvents;
        [SerializeField] List<ActionEvent> m_ActionEvents;
        InputActionMap current;
        readonly List<InputActionMap> hooked = new List<InputActionMap>();

        public event Action<InputAction.CallbackContext> onActionTriggered;

        public InputActionAsset actions
        {
            get => m_Actions;
            set
            {
                if (m_Actions == value) return;
                bool wasActive = inputIsActive;
                if (isActiveAndEnabled) { DeactivateInput(); Unhook(); }
                m_Actions = value;
                current = null;
                if (isActiveAndEnabled) { Hook(); if (wasActive) ActivateInput(); }
            }
        }

        public string defaultActionMap { get => m_DefaultActionMap; set => m_DefaultActionMap = value; }
        public PlayerNotifications notificationBehavior { get => m_NotificationBehavior; set => m_NotificationBehavior = value; }
        public List<ActionEvent> actionEvents { get => m_ActionEvents ??= new List<ActionEvent>(); set => m_ActionEvents = value; }
        public int playerIndex => 0;
        public bool inputIsActive { get; private set; }

        public InputActionMap currentActionMap
        {
            get => current;
            set
            {
                if (inputIsActive) current?.Disable();
                current = value;
                if (inputIsActive) current?.Enable();
            }
        }

        public void SwitchCurrentActionMap(string mapNameOrId)
        {
            InputActionMap map = m_Actions?.FindActionMap(mapNameOrId);
            if (map == null) { Debug.LogError($"Cannot find action map '{mapNameOrId}' in actions '{m_Actions}'"); return; }
            currentActionMap = map;
        }

        public void ActivateInput()
        {
            inputIsActive = true;
            if (current == null && !string.IsNullOrEmpty(m_DefaultActionMap)) current = m_Actions?.FindActionMap(m_DefaultActionMap);
            if (current != null) current.Enable();
            else m_Actions?.Enable();
        }

        public void DeactivateInput()
        {
            inputIsActive = false;
            m_Actions?.Disable();
        }

        /// <summary>Host: calls the handler for every callback of the named action ("action" or "map/action").</summary>
        public ActionEvent Bind(string actionName, UnityAction<InputAction.CallbackContext> handler)
        {
            InputAction action = m_Actions?.FindAction(actionName);
            ActionEvent e = action != null ? new ActionEvent(action) : new ActionEvent { actionName = actionName };
            e.AddListener(handler);
            actionEvents.Add(e);
            return e;
        }

        void OnEnable() { Hook(); ActivateInput(); }
        void OnDisable() { DeactivateInput(); Unhook(); }

        void Hook()
        {
            if (m_Actions == null || hooked.Count > 0) return;
            foreach (InputActionMap map in m_Actions.actionMaps) { map.actionTriggered += Dispatch; hooked.Add(map); }
        }

        void Unhook()
        {
            foreach (InputActionMap map in hooked) map.actionTriggered -= Dispatch;
            hooked.Clear();
        }

        void Dispatch(InputAction.CallbackContext ctx)
        {
            if (!this) return;
            onActionTriggered?.Invoke(ctx);
            if (m_NotificationBehavior != PlayerNotifications.InvokeUnityEvents) return;
            foreach (ActionEvent e in actionEvents.ToArray())
                if (e != null && e.Matches(ctx.action)) e.Invoke(ctx);
        }
    }
}
