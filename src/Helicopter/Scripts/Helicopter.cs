/*
 * Flies this transform from its current position down onto target in two DOTween legs, then later
 * lifts off and flies to end, while adding a shake offset to the camera's local position. OnEnable
 * starts the landing. When the landing finishes, MarkLanded sets the ready flag and raises
 * onLanded. Takeoff runs only after that flag is set, either when called from outside or
 * automatically after groundPauseSec if autoTakeoff is on. Each leg is a virtual 0-to-1 float
 * tween that writes position, roll tilt and _shake, and LateUpdate applies _shake to the camera
 * while a sequence exists.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

namespace Helicopter.Scripts
{
    public class Helicopter : MonoBehaviour
    {
        [Header("Movement")]
        [SerializeField] private Transform target;

        [SerializeField] private Transform end;

        [SerializeField, Min(0.01f)] private float landingTimeSec = 5f;

        [SerializeField, Min(0.01f)] private float takeoffTimeSec = 4f;

        [SerializeField, Min(0f)] private float groundPauseSec = 0.8f;

        [SerializeField] private bool autoTakeoff;

        [SerializeField] private float landingHoverHeight = 0.6f;

        [SerializeField] private float takeoffHoverHeight = 1.2f;

        [SerializeField] private float landingTiltAngle = 10f;

        [SerializeField] private float takeoffTiltAngle = 15f;

        [Header("Camera")] [SerializeField] private Transform cameraTransform;

        [SerializeField] private float landingShakeDurationSec = 0.8f;

        [SerializeField] private float takeoffShakeDurationSec = 1.2f;

        [SerializeField] private float landingShakeStrength = 0.2f;

        [SerializeField] private float takeoffShakeStrength = 0.1f;

        [Header("Events")]
        [SerializeField] private UnityEvent onLanded;

        [SerializeField] private UnityEvent onTakeoff;

        /// <summary>
        /// _departure and _levelRotation are captured when the landing starts and reused by
        /// Takeoff, and a non-null _sequence lets LateUpdate drive the camera.
        /// </summary>
        private Sequence _sequence;
        private bool _readyForTakeoff;
        private Vector3 _departure;
        private Quaternion _levelRotation;
        private Vector3 _cameraOrigin;
        private Vector3 _shake;

        private void OnEnable()
        {
            if (cameraTransform)
            {
                // Captured before any shake is applied so that OnDisable and LateUpdate have an
                // unshaken base.
                _cameraOrigin = cameraTransform.localPosition;
            }

            HelicopterMove();
        }

        private void OnDisable()
        {
            _sequence?.Kill();
            _sequence = null;
            _readyForTakeoff = false;

            if (cameraTransform)
            {
                cameraTransform.localPosition = _cameraOrigin;
            }
        }

        public void HelicopterMove()
        {
            // Without both target and end, nothing moves.
            if (!isActiveAndEnabled || !target || !end) return;

            // Killing any running sequence lets HelicopterMove restart a flight from wherever the
            // transform currently is.
            _sequence?.Kill();
            _shake = Vector3.zero;
            _readyForTakeoff = false;
            // The end position is copied now, so moving end after landing starts does not change
            // where takeoff goes.
            _departure = end.position;
            _levelRotation = transform.rotation;
            MusicSystem.PlaySfx(SoundId.HelicopterFlight, false);

            var landingSpot = target.position;
            var levelRotation = _levelRotation;
            var hover = landingSpot + Vector3.up * landingHoverHeight;

            _sequence = DOTween.Sequence();
            // Landing splits 75/25: with 5 s, a 3.75 s leg to a point 0.6 above target with
            // negative tilt, then a 1.25 s level descent with shake.
            _sequence.Append(FlightLeg(transform.position, hover, levelRotation, -landingTiltAngle,
                landingTimeSec * 0.75f));
            _sequence.Append(FlightLeg(hover, landingSpot, levelRotation, 0, landingTimeSec * 0.25f,
                landingShakeDurationSec, landingShakeStrength));

            if (autoTakeoff)
            {
                _sequence.AppendCallback(MarkLanded);
                _sequence.AppendInterval(groundPauseSec);
                _sequence.AppendCallback(Takeoff);
            }
            else
            {
                // Without autoTakeoff, the ready flag is set only when the sequence completes, and
                // Takeoff must be called from outside.
                _sequence.OnComplete(MarkLanded);
            }
        }

        private void MarkLanded()
        {
            _readyForTakeoff = true;
            onLanded?.Invoke();
        }

        public void Takeoff()
        {
            // Calls made before landing completes or while disabled are ignored, and clearing the
            // flag makes a repeated call a no-op.
            if (!isActiveAndEnabled || !_readyForTakeoff) return;

            _readyForTakeoff = false;
            _sequence?.Kill();

            MusicSystem.PlaySfx(SoundId.HelicopterFlight, false);

            // Liftoff starts from the current position, not from target.
            var groundSpot = transform.position;
            var hover = groundSpot + Vector3.up * takeoffHoverHeight;

            _sequence = DOTween.Sequence();
            _sequence.AppendCallback(() => onTakeoff?.Invoke());
            // Takeoff splits 28/72: with 4 s, a 1.12 s rise to 1.2 above the ground with shake
            // fading from the start, then 2.88 s to the departure point with tilt.
            _sequence.Append(FlightLeg(groundSpot, hover, _levelRotation, 0, takeoffTimeSec * 0.28f,
                takeoffShakeDurationSec, takeoffShakeStrength, true));
            _sequence.Append(
                FlightLeg(hover, _departure, _levelRotation, takeoffTiltAngle, takeoffTimeSec * 0.72f));
        }

        private Tween FlightLeg(Vector3 from, Vector3 to, Quaternion level, float tilt, float duration,
            float shakeDuration = 0, float shakeStrength = 0, bool shakeAtStart = false)
        {
            // Duration is clamped to at least 0.01 s, and Ease.Linear leaves all shaping to the
            // callback.
            return DOVirtual.Float(0, 1, Mathf.Max(0.01f, duration), (t) =>
            {
                // Smootherstep 6t^5-15t^4+10t^3 gives 0, 0.5 and 1 at t = 0, 0.5 and 1, with zero
                // speed at both ends.
                var eased = t * t * t * (t * (6 * t - 15) + 10);
                // bend is 0 at both ends and 1 at mid-leg, so tilt and shake peak halfway and
                // every leg ends level and still.
                var bend = Mathf.Sin(t * Mathf.PI);
                transform.SetPositionAndRotation(Vector3.LerpUnclamped(from, to, eased),
                    level * Quaternion.Euler(0, 0, tilt * bend));

                // Worked example: for the 1.25 s landing descent with 0.8 s shake at t = 0.8,
                // elapsed is 0.25, the fade is 0.6875, bend is about 0.588, and the amplitude is
                // about 0.081 at strength 0.2; legs without shake write zero.
                var elapsed = (shakeAtStart ? t : 1 - t) * duration;
                var strength = shakeDuration > 0 ? bend * (1 - Mathf.Clamp01(elapsed / shakeDuration)) : 0;
                var time = Time.time;
                _shake = new Vector3(Mathf.Sin(time * 37), Mathf.Sin(time * 49), 0) * (shakeStrength * strength);
            }).SetEase(Ease.Linear);
        }

        private void LateUpdate()
        {
            // Once OnDisable has nulled the sequence, the camera is left at its restored origin.
            if (!cameraTransform || _sequence == null) return;
            cameraTransform.localPosition = _cameraOrigin + _shake;
        }
    }
}
