/*
 * Lets a player inside this trigger charge a LighthouseEnergy. Entering shows the interaction
 * outline. StartCharging runs a coroutine that adds chargePerSecond each second and drives the
 * drum animation. StopCharging, or the last player leaving, ends it and puts the original sprite
 * back. A static count of running chargers, shared by every instance, backs IsCharging, so each
 * start must be matched by exactly one stop.
 */
using DefaultNamespace.Audio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class LighthouseCharger : MonoBehaviour
{
    [SerializeField] private float chargePerSecond = 15f;
    [SerializeField] private LighthouseEnergy lighthouseEnergy;
    [SerializeField] private SpriteRenderer interactionOutline;
    [SerializeField] private ChargerDrumAnimation drumAnimation;
    private static int activeChargers;
    private Coroutine chargingCoroutine;
    private AudioSource chargingSound;
    private readonly HashSet<Collider2D> playersInRange = new HashSet<Collider2D>();
    public static bool IsCharging => activeChargers > 0;

    /// <summary>
    /// Zeroes the shared count as the runtime starts, so a count left in statics from an earlier
    /// run in the same domain does not carry over.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetChargingState() => activeChargers = 0;

    private void Awake()
    {
        GetComponent<Collider2D>().isTrigger = true;
        if (drumAnimation == null) TryGetComponent(out drumAnimation);
        if (drumAnimation != null) drumAnimation.ConfigureOutline(interactionOutline);
    }

    public void StartCharging()
    {
        // A second start would run two coroutines and count this charger twice. Without an energy
        // target there is nothing to charge.
        if (chargingCoroutine != null || lighthouseEnergy == null) return;
        chargingSound = MusicSystem.PlayLoopedSfx(SoundId.Hint);
        chargingCoroutine = StartCoroutine(Charge());
        activeChargers++;
    }

    public void StopCharging()
    {
        if (chargingCoroutine == null) return;
        StopCoroutine(chargingCoroutine);
        chargingCoroutine = null;
        activeChargers--;
        if (chargingSound != null) chargingSound.Stop();
        chargingSound = null;
        if (drumAnimation != null) drumAnimation.Stop(interactionOutline);
    }

    private IEnumerator Charge()
    {
        var elapsed = 0f;
        while (true)
        {
            lighthouseEnergy.Recharge(chargePerSecond * Time.deltaTime);
            // Elapsed is passed before it is advanced, so the first frame of charging shows crank
            // frame 0.
            if (drumAnimation != null) drumAnimation.Show(elapsed, interactionOutline);
            elapsed += Time.deltaTime;
            yield return null;
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Trigger messages also reach a disabled behaviour, so this check keeps a disabled charger
        // from showing its outline.
        if (!isActiveAndEnabled || !other.CompareTag("Player")) return;
        playersInRange.Add(other);
        if (interactionOutline != null) interactionOutline.enabled = true;
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        // Remove fails for colliders that were never added. While another player is still inside,
        // the outline and charging stay on.
        if (!playersInRange.Remove(other) || playersInRange.Count > 0) return;
        HideOutline();
        StopCharging();
    }

    private void OnDisable()
    {
        playersInRange.Clear();
        HideOutline();
        StopCharging();
    }

    private void HideOutline()
    {
        if (interactionOutline != null) interactionOutline.enabled = false;
    }
}
