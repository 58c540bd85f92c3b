using System.Collections;
using DefaultNamespace.Global;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Helicopter.Scripts
{
    /// <summary>
    /// Rescue after the minigame's victory: the helicopter flies in and lands, drops its charge,
    /// the player walks aboard and it takes off. The scene wires LighthouseMinigame.onVictory to
    /// Begin and the helicopter's onLanded to OnLanded.
    /// </summary>
    public class HelicopterRescue : MonoBehaviour
    {
        [SerializeField] private Helicopter helicopter;

        [SerializeField] private RescueHelicopterVisual visual;

        /// <summary>The helicopter's landing target; its height is measured from here.</summary>
        [SerializeField] private Transform landingSpot;

        /// <summary>Where the charge falls; it follows the transform if it moves.</summary>
        [SerializeField] private Transform chargeTarget;

        [SerializeField] private Player player;

        /// <summary>Flipped to face the way the player walks; may be left empty.</summary>
        [SerializeField] private Transform playerFacingRoot;

        public void Begin()
        {
            // An active helicopter means the rescue has already started.
            if (!helicopter || helicopter.gameObject.activeSelf) return;

            // Its OnEnable starts the flight in.
            helicopter.gameObject.SetActive(true);
        }

        public void OnLanded()
        {
            StartCoroutine(Board());
        }

        private void Update()
        {
            // Keeps the shadow and rotor wash on the ground under the flying body.
            if (helicopter && helicopter.isActiveAndEnabled)
            {
                visual.Height = Mathf.Max(0f, helicopter.transform.position.y - landingSpot.position.y);
            }
        }

        private IEnumerator Board()
        {
            var charge = RescueCharge.Create(helicopter.transform);
            // Without a target the charge drops to the ground just below its cradle.
            var target = chargeTarget ? chargeTarget.position : charge.transform.position + Vector3.down;
            yield return charge.FallTo(target, chargeTarget);
            charge.Burst(charge.transform.position, Camera.main);

            // The player's own input, movement and aim stop while the mover walks them aboard.
            foreach (Behaviour own in new Behaviour[]
                         { player.GetComponent<PlayerInput>(), player.Movement, player.GetComponent<PlayerFacing>() })
            {
                if (own) own.enabled = false;
            }

            var mover = player.gameObject.AddComponent<RescuePathMover>();
            mover.Begin(visual.transform.position + visual.BoardingOffset,
                FindAnyObjectByType<RuntimeNavMesh2D>(), playerFacingRoot);
            yield return new WaitUntil(() => mover.Arrived);

            player.gameObject.SetActive(false);
            helicopter.Takeoff();
        }
    }
}
