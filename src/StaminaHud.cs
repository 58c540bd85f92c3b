/*
 * Shows a stamina bar while stamina is below full or while the show-vitals input is held, and
 * fades it out otherwise. It subscribes to PlayerMovement.StaminaChanged while enabled. Both that
 * event and the input handler pass a 0–1 fraction to Refresh, which toggles the visibility class
 * with separate fade-in and fade-out timing and sets the fill's width and colour.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

[RequireComponent(typeof(UIDocument))]
public sealed class StaminaHud : MonoBehaviour
{
    [SerializeField] private UIDocument hudDocument;
    [SerializeField] private PlayerMovement movement;
    [Header("Fade (seconds)")]
    [SerializeField, Min(0f)] private float fadeInDuration = 0.14f, fadeOutDuration = 0.24f;
    [SerializeField, Min(0f)] private float fadeOutDelay;

    [SerializeField] private Color lowColor = new(0.60f, 0.42f, 0.33f);
    [SerializeField] private Color middleColor = new(0.67f, 0.55f, 0.39f);
    [SerializeField] private Color highColor = new(0.54f, 0.64f, 0.49f);

    private VisualElement bar, fill;
    private bool showVitalsHeld;

    private void OnEnable()
    {
        var root = hudDocument.rootVisualElement;
        // The UI document must contain elements named stamina-bar and stamina-fill. Both are
        // looked up again each time the component is enabled.
        bar = root.Q("stamina-bar");
        fill = root.Q("stamina-fill");
        movement.StaminaChanged += Refresh;
        // Draws the current state at once instead of waiting for the next change event.
        Refresh(movement.CurrentStamina / movement.MaxStamina);
    }

    private void OnDisable()
    {
        showVitalsHeld = false;
        movement.StaminaChanged -= Refresh;
        // Hides the bar on disable, since no more updates will arrive.
        bar.RemoveFromClassList("stamina-bar--visible");
    }

    private void OnShowVitals(InputValue value)
    {
        if (!isActiveAndEnabled) return;
        showVitalsHeld = value.isPressed;
        Refresh(movement.CurrentStamina / movement.MaxStamina);
    }

    private void Refresh(float fraction)
    {
        bool visible = showVitalsHeld || fraction < 1f;
        // Delay and duration are set before the class toggles, and only when visibility actually
        // changes. Showing uses fadeInDuration with no delay; hiding waits fadeOutDelay, then
        // fades over fadeOutDuration.
        if (bar.ClassListContains("stamina-bar--visible") != visible)
        {
            bar.style.transitionDelay = new StyleList<TimeValue>(new List<TimeValue> { new TimeValue(visible ? 0f : fadeOutDelay) });
            bar.style.transitionDuration = new StyleList<TimeValue>(new List<TimeValue> { new TimeValue(visible ? fadeInDuration : fadeOutDuration) });
            bar.EnableInClassList("stamina-bar--visible", visible);
        }
        // The fill is scaled horizontally by the fraction. Colour blends low to middle over 0–0.5
        // and middle to high over 0.5–1, so 0.25 gives the midpoint of low and middle and 0.75 the
        // midpoint of middle and high.
        fill.style.scale = new Scale(new Vector2(fraction, 1f));
        fill.style.backgroundColor = fraction < .5f
            ? Color.Lerp(lowColor, middleColor, fraction * 2f)
            : Color.Lerp(middleColor, highColor, fraction * 2f - 1f);
    }
}
