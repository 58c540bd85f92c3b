/*
 * Holds at most one nearby lamp and one nearby charger and routes the interact input to them, with
 * the lamp taking priority on a press. Lamp proximity comes from SetNearbyLamp and charger
 * proximity from 2D trigger callbacks. InteractionEntered is raised with true for a newly entered
 * lamp and false for a newly entered charger.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Lighthouse.Scripts
{
    public class PlayerLighthouseInteraction : MonoBehaviour
    {
        public static event Action<bool> InteractionEntered;
        private LighthouseCharger nearbyCharger;
        private LighthouseLampInteraction nearbyLamp;

        internal bool IsNearLamp => nearbyLamp != null;
        internal bool IsNearCharger => nearbyCharger != null;

        public void SetNearbyLamp(LighthouseLampInteraction lamp, bool inRange)
        {
            if (inRange && nearbyLamp != lamp)
                InteractionEntered?.Invoke(true);

            // Clears only when the reporting lamp is the current one: if lamp A is held and lamp B
            // reports false, A stays.
            if (inRange || nearbyLamp == lamp)
                nearbyLamp = inRange ? lamp : null;
        }

        public void OnInteract(InputValue value)
        {
            // Presses are ignored while time is frozen, but releases still pass through so that
            // charging can stop.
            if (value.isPressed && Time.timeScale == 0f) return;
            if (value.isPressed && nearbyLamp != null)
            {
                nearbyLamp.Interact();
                return;
            }

            if (nearbyCharger == null) return;

            if (value.isPressed)
                nearbyCharger.StartCharging();
            else
                nearbyCharger.StopCharging();
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.TryGetComponent<LighthouseCharger>(out var charger))
            {
                if (nearbyCharger != charger)
                    InteractionEntered?.Invoke(false);
                nearbyCharger = charger;
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.TryGetComponent<LighthouseCharger>(out var charger)
                && nearbyCharger == charger)
            {
                // Leaving the charger's trigger stops any charging in progress before the
                // reference is dropped.
                nearbyCharger.StopCharging();
                nearbyCharger = null;
            }
        }
    }
}
