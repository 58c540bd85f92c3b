/*
 * Reads the keyboard each frame to move the player, repair the fence, open the navigation console
 * and aim the pistol, and fades the roof out while the player is inside. While navigation is open
 * it takes all input and movement stops, and a cutscene lock stops the rest. The roof fade scales
 * each sprite's starting alpha. LateUpdate runs the fade after movement, so it follows this
 * frame's position.
 */
using DefaultNamespace.Audio;
using UnityEngine;
using UnityEngine.InputSystem;

public sealed partial class LighthousePlayer : MonoBehaviour
{
    private static readonly Rect Yard = Rect.MinMaxRect(-4.75f, -4.45f, 1.62f, -0.08f);
    private static readonly Rect Room = Rect.MinMaxRect(4.25f, -1.26f, 7.35f, 0.31f);
    [SerializeField, Min(0)] private float roofFadeSeconds = 0.28f;
    [SerializeField] private GameObject roof;
    [SerializeField] private SpriteRenderer lantern;
    [SerializeField] private Transform stairs;
    [SerializeField] private Transform console;
    private SpriteRenderer[] roofSprites;
    private Color[] roofColors;
    private float roofOpacity;
    private LighthouseNavigation navigation;
    private LighthousePistol pistol;
    private bool cutsceneLocked;
    [SerializeField] private HarborFence fence;
    public void SetCutsceneLock(bool locked) { cutsceneLocked = locked; if (locked && pistol) pistol.UpdateAim(false); }

    private void Start()
    {
        pistol = GetComponent<LighthousePistol>();
        roofSprites = roof.GetComponentsInChildren<SpriteRenderer>(true);
        roofColors = new Color[roofSprites.Length];
        for (var index = 0; index < roofSprites.Length; index++) roofColors[index] = roofSprites[index].color;
        // The starting opacity is set at once rather than faded, so starting inside shows no roof
        // from the first frame.
        roofOpacity = IsInside ? 0f : 1f;
        ApplyRoofOpacity();
    }
    private void LateUpdate()
    {
        var targetOpacity = IsInside ? 0f : 1f;
        // MoveTowards steps by deltaTime / roofFadeSeconds, so a full fade takes roofFadeSeconds
        // (0.28 s by default), and a value of zero switches at once.
        var nextOpacity = roofFadeSeconds > 0f
            ? Mathf.MoveTowards(roofOpacity, targetOpacity, Time.deltaTime / roofFadeSeconds)
            : targetOpacity;
        if (nextOpacity == roofOpacity) return;

        roofOpacity = nextOpacity;
        ApplyRoofOpacity();
    }
    private void Update()
    {
        var keyboard = Keyboard.current;
        if (keyboard == null)
            return;
        if (navigation != null && navigation.IsOpen)
        {
            if (pistol) pistol.UpdateAim(false);
            navigation.Tick(keyboard);
            if (navigation.Won) lantern.enabled = true;
            return;
        }
        if (cutsceneLocked)
            return;
        if (fence && keyboard.fKey.isPressed && Vector2.Distance(transform.position, fence.transform.position) < 1.2f)
            fence.Repair(Time.deltaTime);
        // Axis gives -1, 0 or 1, and opposite keys cancel. Clamping keeps diagonals from being
        // faster: right and up together give (0.707, 0.707) times 3 units per second.
        var movement = Vector2.ClampMagnitude(new Vector2(
            Axis(keyboard.dKey.isPressed || keyboard.rightArrowKey.isPressed,
                keyboard.aKey.isPressed || keyboard.leftArrowKey.isPressed),
            Axis(keyboard.wKey.isPressed || keyboard.upArrowKey.isPressed,
                keyboard.sKey.isPressed || keyboard.downArrowKey.isPressed)), 1f) * (3f * Time.deltaTime);
        Move(new Vector2(movement.x, 0f));
        Move(new Vector2(0f, movement.y));
        if (IsInside && keyboard.eKey.wasPressedThisFrame && Vector2.Distance(transform.position, console.position) < 0.75f)
        {
            // The navigation component is added on first use and reused after that.
            if (navigation == null) navigation = gameObject.AddComponent<LighthouseNavigation>();
            navigation.Open();
        }
        if (pistol) pistol.UpdateAim(navigation == null || !navigation.IsOpen);
    }
    private void ApplyRoofOpacity()
    {
        // SmoothStep eases both ends of the fade; at opacity 0.25 the alpha is 0.156 of the stored
        // value.
        var smoothedOpacity = Mathf.SmoothStep(0f, 1f, roofOpacity);
        for (var index = 0; index < roofSprites.Length; index++)
        {
            var color = roofColors[index];
            color.a *= smoothedOpacity;
            roofSprites[index].color = color;
        }
        roof.SetActive(roofOpacity > 0f);
    }
    private static int Axis(bool positive, bool negative) => (positive ? 1 : 0) - (negative ? 1 : 0);
}
