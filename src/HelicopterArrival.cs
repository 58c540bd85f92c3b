using System.Collections;
using UnityEngine;

/// <summary>
/// Rescue cutscene: the helicopter descends to the landing point while the
/// screen trembles from the rotors, waits for the player to walk up and
/// board, then climbs away and disappears.
/// </summary>
public sealed class HelicopterArrival : MonoBehaviour
{
    [SerializeField] private Transform helicopter, rotor, landingPoint;
    [SerializeField] private LighthousePlayer player;
    [SerializeField][Min(0.1f)] private float duration = 5f;
    [SerializeField][Min(0.1f)] private float departureDuration = 4f;
    [SerializeField][Min(0f)] private float cameraShake = 0.09f;

    private static void Shake(Transform camera, Vector3 origin, float time, float strength)
    {
        // Two independent phases keep the tremor from looking mechanical.
        if (camera)
        {
            camera.position = origin + new Vector3(
                Mathf.Sin(time * 41f),
                Mathf.Sin(time * 53f),
                0f) * strength;
        }
    }

    public IEnumerator Play()
    {
        // An active helicopter means a run is already in progress or has not been reset, so a
        // second Play does nothing.
        if (!helicopter || !rotor || !landingPoint || helicopter.gameObject.activeSelf)
        {
            yield break;
        }
        if (player)
        {
            player.SetCutsceneLock(true);
        }

        // Shake offsets are taken from this one captured position, which is restored after the
        // descent and in finally.
        var camera = Camera.main != null ? Camera.main.transform : null;
        var cameraOrigin = camera ? camera.position : Vector3.zero;
        var heading = helicopter.rotation;
        var start = helicopter.position;
        var end = landingPoint.position;
        var size = helicopter.localScale;
        helicopter.gameObject.SetActive(true);

        // finally runs when the iterator finishes or is disposed. It restores the camera and
        // heading and unlocks the player.
        try
        {
            float elapsed = 0f;
            while (elapsed < duration)
            {
                // sin(progress·π) peaks mid-descent, driving a 0.6 hover bump, a 10° tilt and
                // the strongest shake.
                float progress = Mathf.Clamp01(elapsed / duration);
                helicopter.position = Vector3.Lerp(start, end, Mathf.SmoothStep(0f, 1f, progress));
                float hover = Mathf.Sin(progress * Mathf.PI) * 0.6f;
                helicopter.position += Vector3.up * hover;
                helicopter.localScale = size * Mathf.Lerp(1.65f, 1f, progress);
                helicopter.rotation = heading * Quaternion.Euler(
                    0f, 0f, -10f * Mathf.Sin(progress * Mathf.PI));
                Shake(camera, cameraOrigin, elapsed, cameraShake * Mathf.Sin(progress * Mathf.PI));
                rotor.Rotate(0f, 0f, Mathf.Lerp(1350f, 480f, progress) * Time.deltaTime);
                // Yielding before adding the delta makes the first frame use time 0.
                yield return null;
                elapsed += Time.deltaTime;
            }
            // Snaps to the exact landed pose, since the loop exits before progress reaches 1.
            helicopter.position = end;
            helicopter.localScale = size;
            helicopter.rotation = heading;
            if (camera)
            {
                camera.position = cameraOrigin;
            }

            if (player)
            {
                // The player walks up to the landed helicopter on their own.
                player.SetCutsceneLock(false);
                // Waits until the player is within 0.9 of the landing point. A destroyed player
                // ends the wait.
                while (player && Vector2.Distance((Vector2)player.transform.position, (Vector2)end) > 0.9f)
                {
                    rotor.Rotate(0f, 0f, 480f * Time.deltaTime);
                    yield return null;
                }
                if (player)
                {
                    player.SetCutsceneLock(true);
                    // Relocks the player and glides them onto the point at 2 units a second, then
                    // hides them as boarded.
                    while (player && Vector3.Distance(player.transform.position, end) > 0.02f)
                    {
                        player.transform.position = Vector3.MoveTowards(
                            player.transform.position, end, 2f * Time.deltaTime);
                        rotor.Rotate(0f, 0f, 480f * Time.deltaTime);
                        yield return null;
                    }
                    if (player)
                    {
                        player.gameObject.SetActive(false);
                    }
                }
            }

            elapsed = 0f;
            while (elapsed < departureDuration)
            {
                float progress = Mathf.Clamp01(elapsed / departureDuration);
                // progress² starts the climb slowly. The 1.2 arc lifts the path above the straight
                // line.
                helicopter.position = Vector3.Lerp(end, start, progress * progress)
                    + Vector3.up * (Mathf.Sin(progress * Mathf.PI) * 1.2f);
                helicopter.rotation = heading * Quaternion.Euler(
                    0f, 0f, 15f * Mathf.Sin(progress * Mathf.PI));
                Shake(camera, cameraOrigin, elapsed, cameraShake * (1f - progress));
                helicopter.localScale = size * Mathf.Lerp(1f, 1.65f, progress);
                rotor.Rotate(0f, 0f, 1350f * Time.deltaTime);
                yield return null;
                elapsed += Time.deltaTime;
            }
            // Leaves the helicopter at its start position and size and inactive, so a later Play
            // can run again.
            helicopter.position = start;
            helicopter.localScale = size;
            helicopter.gameObject.SetActive(false);
        }
        finally
        {
            if (camera)
            {
                camera.position = cameraOrigin;
            }
            helicopter.rotation = heading;
            if (player)
            {
                player.SetCutsceneLock(false);
            }
        }
    }
}
