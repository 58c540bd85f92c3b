/*
 * Builds an energy bar in code inside the UIDocument's root when enabled, then eases its fill
 * toward the energy level. OnEnergyChanged only sets a target fraction, and Update moves the shown
 * fraction toward it and redraws. Disabling unsubscribes and removes the bar, so the next enable
 * builds it again.
 */
using UnityEngine;
using UnityEngine.UIElements;

[RequireComponent(typeof(UIDocument))]
public sealed class LighthouseEnergyHud : MonoBehaviour
{
    [SerializeField] private LighthouseEnergy energy;
    [SerializeField] private UIDocument document;
    [SerializeField, Min(0.01f)] private float smoothingTime = 0.16f;

    private VisualElement track;
    private VisualElement fill;
    private float displayedCharge;
    private float targetCharge;

    private void OnEnable()
    {
        var root = document != null ? document.rootVisualElement : null;
        if (energy == null || root == null) return;

        root.pickingMode = PickingMode.Ignore;
        root.style.alignItems = Align.Center;
        root.style.justifyContent = Justify.Center;

        track = new VisualElement { pickingMode = PickingMode.Ignore };
        track.style.width = 92;
        track.style.height = 10;
        track.style.flexShrink = 0;
        track.style.paddingLeft = track.style.paddingRight = 2;
        track.style.paddingTop = track.style.paddingBottom = 1;
        track.style.borderTopWidth = track.style.borderBottomWidth = 1;
        track.style.borderLeftWidth = track.style.borderRightWidth = 1;
        track.style.borderTopColor = track.style.borderLeftColor = new Color32(98, 96, 84, 255);
        track.style.borderBottomColor = track.style.borderRightColor = new Color32(51, 49, 44, 255);
        track.style.backgroundColor = new Color32(33, 31, 28, 255);
        root.Add(track);

        fill = new VisualElement { pickingMode = PickingMode.Ignore };
        fill.style.height = Length.Percent(100f);
        fill.style.borderTopWidth = 1;
        fill.style.borderTopColor = new Color32(234, 216, 179, 56);
        track.Add(fill);

        energy.OnEnergyChanged += Refresh;
        Refresh(energy.CurrentEnergy);
        // Starting at the current level keeps the bar from sweeping up from empty when it first
        // appears.
        displayedCharge = targetCharge;
        DrawCharge(displayedCharge);
    }

    private void OnDisable()
    {
        if (energy != null) energy.OnEnergyChanged -= Refresh;
        track?.RemoveFromHierarchy();
    }

    private void Refresh(float charge) =>
        targetCharge = Mathf.Clamp01(charge / energy.MaxEnergy);

    private void Update()
    {
        if (fill == null || displayedCharge == targetCharge) return;
        // This easing does not depend on frame rate. With smoothingTime 0.16 and a 60 fps frame,
        // response is about 0.099, so each frame closes nearly a tenth of the remaining gap.
        var response = 1f - Mathf.Exp(-Time.deltaTime / Mathf.Max(0.01f, smoothingTime));
        displayedCharge = Mathf.Lerp(displayedCharge, targetCharge, response);
        // Lerp only approaches the target, so the last thousandth is snapped, which lets the
        // equality check above stop redrawing.
        if (Mathf.Abs(displayedCharge - targetCharge) < 0.001f) displayedCharge = targetCharge;
        DrawCharge(displayedCharge);
    }

    private void DrawCharge(float fraction)
    {
        // The fill is hidden at zero and switches to the low colour at a quarter charge or less.
        fill.style.display = fraction > 0f ? DisplayStyle.Flex : DisplayStyle.None;
        fill.style.width = Length.Percent(fraction * 100f);
        fill.style.backgroundColor = fraction <= 0.25f ? new Color32(150, 91, 67, 255) : new Color32(171, 137, 82, 255);
    }
}
