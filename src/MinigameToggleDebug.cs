/*
 * Toggles the LighthouseMinigame on the same GameObject each time F1 is pressed, and does nothing
 * while there is no current keyboard.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Debug controller: F1 toggles the attached <see cref="LighthouseMinigame"/>.
/// </summary>
[RequireComponent(typeof(LighthouseMinigame))]
public sealed class MinigameToggleDebug : MonoBehaviour
{
    private LighthouseMinigame _minigame;

    private void Awake()
    {
        _minigame = GetComponent<LighthouseMinigame>();
    }

    private void Update()
    {
        if (Keyboard.current != null && Keyboard.current.f1Key.wasPressedThisFrame)
        {
            _minigame.Toggle();
        }
    }
}
