/*
 * Finds its two references when enabled, subscribes once to the minigame's penalty event, pushes
 * its progress at once, then re-sends the progress every frame. The subscribed instance is kept
 * apart from the serialized field so disabling unhooks exactly what was hooked.
 */
using UnityEngine;

// Feeds the lighthouse minigame's progress to the wave manager and turns its
// penalty requests into penalty waves.
public sealed class ZombieWaveBridge : MonoBehaviour
{
    [SerializeField] private LighthouseMinigame minigame;
    [SerializeField] private DefaultNamespace.Global.GameManager waves;

    LighthouseMinigame _subscribed;

    void OnEnable()
    {
        if (waves == null)
        {
            waves = GetComponent<DefaultNamespace.Global.GameManager>();
        }

        if (minigame == null)
        {
            minigame = Object.FindFirstObjectByType<LighthouseMinigame>(
                FindObjectsInactive.Include);
        }

        // Without both references, no listener is added and Update sends nothing.
        if (minigame == null || waves == null)
        {
            return;
        }

        _subscribed = minigame;
        _subscribed.onZombiePenaltyRequested.AddListener(OnPenalty);
        // Sent here too so the count is current before the first Update.
        waves.SetSavedShips(minigame.Progress);
    }

    void Update()
    {
        if (minigame != null && waves != null)
        {
            waves.SetSavedShips(minigame.Progress);
        }
    }

    void OnPenalty()
    {
        if (waves != null)
        {
            waves.RequestPenaltyWave();
        }
    }

    void OnDisable()
    {
        if (_subscribed != null)
        {
            _subscribed.onZombiePenaltyRequested.RemoveListener(OnPenalty);
        }

        _subscribed = null;
    }
}
