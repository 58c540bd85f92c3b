using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

/// <summary>
/// Player-health bar. On every refresh from <see cref="PlayerHealth"/> the
/// fill's <c>scale</c> is set to (fraction, 1). The bar is shown while health
/// is below full or while the show-vitals input is held, fading in and out
/// with the configured durations and fade-out delay.
/// </summary>
[RequireComponent(typeof(UIDocument))]
public sealed class HealthHud : MonoBehaviour
{
    [SerializeField]
    private UIDocument hudDocument;

    [SerializeField]
    private PlayerHealth health;

    [Header("Fade (seconds)")]

    [SerializeField, Min(0f)]
    private float fadeInDuration = 0.14f;

    [SerializeField, Min(0f)]
    private float fadeOutDuration = 0.24f;

    [SerializeField, Min(0f)]
    private float fadeOutDelay;

    private VisualElement row;
    private VisualElement fill;
    private bool showVitalsHeld;

    private void OnEnable()
    {
        var root = hudDocument.rootVisualElement;
        row = root.Q("health-row");
        fill = root.Q("health-fill");
        // Refreshing right after subscribing makes the bar match the current health as soon as it
        // is enabled.
        health.HealthChanged += Refresh;
        Refresh(health.NormalizedHealth);
    }

    private void OnDisable()
    {
        showVitalsHeld = false;
        health.HealthChanged -= Refresh;
        row.RemoveFromClassList("health-row--visible");
    }

    private void OnShowVitals(InputValue value)
    {
        // Input can arrive while the component is disabled. It is ignored so a held state isn't
        // stored; OnDisable clears that state.
        if (!isActiveAndEnabled)
        {
            return;
        }

        // On release the bar hides again unless health is below full.
        showVitalsHeld = value.isPressed;
        Refresh(health.NormalizedHealth);
    }

    private void Refresh(float fraction)
    {
        fill.style.scale = new StyleScale(new Scale(new Vector2(fraction, 1f)));
        bool visible = showVitalsHeld || fraction < 1f;
        // Returning early keeps a running fade from being restarted by repeated refreshes.
        if (row.ClassListContains("health-row--visible") == visible)
        {
            return;
        }

        // Delay and duration are set before the class toggles, so the transition uses the timing
        // for its direction.
        row.style.transitionDelay = new StyleList<TimeValue>(new List<TimeValue>
            { new TimeValue(visible ? 0f : fadeOutDelay) });
        row.style.transitionDuration = new StyleList<TimeValue>(new List<TimeValue>
            { new TimeValue(visible ? fadeInDuration : fadeOutDuration) });
        row.EnableInClassList("health-row--visible", visible);
    }
}
