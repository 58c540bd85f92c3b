// Stand-in for the Input System's PlayerInput: enables its actions while enabled and sends On<Action> messages to its
// GameObject (Send Messages) or to it and its children (Broadcast Messages) when they trigger.
namespace UnityEngine.InputSystem
{
    public enum PlayerNotifications
    {
        SendMessages,
        BroadcastMessages
    }

    public class PlayerInput : MonoBehaviour
    {
        [SerializeField] private InputActionAsset m_Actions;
        [SerializeField] private PlayerNotifications m_NotificationBehavior;

        public InputActionAsset actions
        {
            get => m_Actions;
            set
            {
                OnDisable();
                m_Actions = value;
                if (isActiveAndEnabled)
                    OnEnable();
            }
        }

        private void OnEnable()
        {
            if (m_Actions == null || InputHost.players.Contains(this))
                return;
            if (InputHost.players.Exists(player => player.m_Actions == m_Actions))
                m_Actions = m_Actions.Clone();
            InputHost.players.Add(this);
            m_Actions.Enable();
        }

        private void OnDisable()
        {
            if (InputHost.players.Remove(this))
                m_Actions.Disable();
        }

        // The value goes as an InputValue; a receiver without a parameter is called without it.
        internal void SendMessages()
        {
            foreach (var action in m_Actions.actions)
            {
                if (!action.send || !InputHost.players.Contains(this))
                    continue;
                var value = new InputValue(action.value);
                if (m_NotificationBehavior == PlayerNotifications.BroadcastMessages)
                    gameObject.BroadcastMessage("On" + action.name, value, SendMessageOptions.DontRequireReceiver);
                else
                    gameObject.SendMessage("On" + action.name, value, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
