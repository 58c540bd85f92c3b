/*
 * Draws the rescue helicopter's rotors from pixel frames built in Awake. Each LateUpdate moves,
 * scales and fades the ground shadow, an added contact shadow and the rotor-wash dust from the
 * Height set from outside. RescuePathMover drives a Rigidbody2D along a NavMesh path to the point
 * given to Begin, querying the path again every 0.4 seconds.
 */
using DefaultNamespace.Global;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Animates the rescue helicopter's rotors and shadows and reports the
/// fuselage's world bounds.
/// </summary>
public sealed class RescueHelicopterVisual : MonoBehaviour
{
    private const int RotorPhases = 8;

    [SerializeField] private SpriteRenderer fuselage;
    [SerializeField] private SpriteRenderer shadow;
    [SerializeField] private Transform rotor;
    [SerializeField] private Transform tailRotor;
    private Vector3 shadowOffset;
    private Vector3 shadowScale;
    private SpriteRenderer contactShadow;
    private RescueRotorWash rotorWash;
    private SpriteRenderer mainBlades;
    private SpriteRenderer tailBlades;
    private Sprite[] mainFrames;
    private Sprite[] tailFrames;

    public Bounds Bounds => fuselage.bounds;
    /// <summary>
    /// The local offset (1.1, -1.5) is turned into world space with the transform's rotation and
    /// scale but not its position, so callers add it to the helicopter's position.
    /// </summary>
    public Vector3 BoardingOffset => transform.TransformVector(new Vector3(1.1f, -1.5f, 0f));
    public float Height { get; set; }

    private void Awake()
    {
        if (shadow != null)
        {
            // The authored shadow pose is the baseline that LateUpdate offsets and scales by
            // Height.
            shadowOffset = shadow.transform.localPosition;
            shadowScale = shadow.transform.localScale;
            contactShadow = new GameObject("Helicopter contact shadow").AddComponent<SpriteRenderer>();
            contactShadow.transform.SetParent(transform, false);
            contactShadow.sprite = shadow.sprite;
            contactShadow.sharedMaterial = shadow.sharedMaterial;
            contactShadow.sortingLayerID = shadow.sortingLayerID;
            // The contact shadow reuses the shadow's sprite and material and sorts one step above
            // it; Create can return null, which LateUpdate checks before using the wash.
            contactShadow.sortingOrder = shadow.sortingOrder + 1;
            rotorWash = RescueRotorWash.Create(transform, shadow);
        }

        // Blade poses are generated at runtime and swapped as frames.
        mainFrames = CreateRotorFrames(64, 14, 8f);
        tailFrames = CreateRotorFrames(16, 16, 16f);
        mainBlades = InstallRotor(rotor, mainFrames[0]);
        tailBlades = InstallRotor(tailRotor, tailFrames[0]);
    }

    private void LateUpdate()
    {
        if (mainBlades != null)
        {
            // The 8 frames cycle at 46 per second, so at Time.time 1.0, floor(46) % 8 picks frame
            // 6. Each frame turns the blades 11.25°, so frame 7 runs into frame 0 without a jump.
            mainBlades.sprite = mainFrames[Mathf.FloorToInt(Time.time * 46f) % RotorPhases];
        }

        if (tailBlades != null)
        {
            tailBlades.sprite = tailFrames[Mathf.FloorToInt(Time.time * 59f) % RotorPhases];
        }

        if (shadow != null)
        {
            // Height 0 to 6 maps to ratio 0 to 1. At Height 3 the shadow sits 0.325 to the right,
            // scales by 1.11 and has alpha 0.265; at Height 6 and above it stops changing.
            float ratio = Mathf.Clamp01(Height / 6f);
            Vector3 contact = transform.position + Vector3.Scale(shadowOffset, transform.lossyScale)
                - Vector3.up * Height;
            shadow.transform.SetPositionAndRotation(contact + Vector3.right * ratio * 0.65f, Quaternion.identity);
            shadow.transform.localScale = shadowScale * Mathf.Lerp(1f, 1.22f, ratio);
            shadow.color = new Color(0f, 0f, 0f, Mathf.Lerp(0.43f, 0.1f, ratio));
            // A tight contact shadow fades in as the helicopter nears the ground.
            float contactLift = 1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0f, 1.1f, Height));
            // contactLift is 1 at Height 0 and 0 from Height 1.1 up. At Height 0.55 it is 0.5,
            // which gives alpha 0.16, and the shadow is hidden once it reaches 0.
            contactShadow.enabled = contactLift > 0f;
            contactShadow.transform.SetPositionAndRotation(contact, Quaternion.identity);
            contactShadow.transform.localScale = Vector3.Scale(shadowScale, new Vector3(0.72f, 0.62f, 1f));
            contactShadow.color = new Color(0f, 0f, 0f, 0.32f * contactLift);
            if (rotorWash != null)
            {
                rotorWash.Refresh(contact, Height);
            }
        }
    }

    private SpriteRenderer InstallRotor(Transform root, Sprite sprite)
    {
        if (root == null)
        {
            return null;
        }
        foreach (Transform child in root)
        {
            child.gameObject.SetActive(false);
        }
        root.localScale = Vector3.one;
        root.localRotation = Quaternion.identity;
        var renderer = new GameObject("Pixel rotor motion").AddComponent<SpriteRenderer>();
        renderer.transform.SetParent(root, false);
        renderer.sprite = sprite;
        renderer.sortingOrder = 151;
        return renderer;
    }

    private static Sprite[] CreateRotorFrames(int width, int height, float pixelsPerUnit)
    {
        var frames = new Sprite[RotorPhases];
        for (int frame = 0; frame < frames.Length; frame++)
        {
            var pixels = new Color32[width * height];
            // Steps of π/16 (11.25°) over 8 frames span a quarter turn, and two perpendicular
            // blades repeat their pattern every quarter turn.
            float angle = frame * Mathf.PI / (RotorPhases * 2f);
            Vector2 firstBlade = RotorAxis(angle, width, height);
            Vector2 secondBlade = RotorAxis(angle + Mathf.PI * 0.5f, width, height);
            Vector2 firstBladeBlur = RotorAxis(angle - 0.22f, width, height);
            Vector2 secondBladeBlur = RotorAxis(angle + Mathf.PI * 0.5f - 0.22f, width, height);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    float normalizedX = (x + 0.5f - width * 0.5f) / (width * 0.48f);
                    float normalizedY = (y + 0.5f - height * 0.5f) / (height * 0.43f);
                    float radius = normalizedX * normalizedX + normalizedY * normalizedY;
                    // Pixels outside the ellipse whose semi-axes are 0.48 of the width and 0.43 of
                    // the height keep the array's default, which is fully transparent.
                    if (radius > 1f)
                    {
                        continue;
                    }
                    Vector2 cell = new Vector2(x + 0.5f - width * 0.5f, y + 0.5f - height * 0.5f);
                    // Because the axis is a unit vector, the absolute 2D cross product is the
                    // cell's distance in pixels from that blade's line through the centre.
                    float blade = Mathf.Abs(cell.x * firstBlade.y - cell.y * firstBlade.x);
                    float perpendicular = Mathf.Abs(cell.x * secondBlade.y - cell.y * secondBlade.x);
                    float blurredFirst = Mathf.Abs(cell.x * firstBladeBlur.y - cell.y * firstBladeBlur.x);
                    float blurredSecond = Mathf.Abs(
                        cell.x * secondBladeBlur.y - cell.y * secondBladeBlur.x);
                    float bladeCore = Mathf.Min(blade, perpendicular);
                    float motionBlur = Mathf.Min(blurredFirst, blurredSecond);
                    // Pixels within 0.7 of a blade are solid grey. The rest get falling alpha: 86
                    // near the trailing blur lines, 62 on the rim beyond radius 0.82, and 23 over
                    // the rest of the disc.
                    bool shadedBlade = bladeCore < 0.7f;
                    bool lightBlade = !shadedBlade && motionBlur < 0.85f;
                    bool rim = radius > 0.82f && !shadedBlade;
                    pixels[y * width + x] = shadedBlade
                        ? new Color32(140, 151, 140, 159)
                        : new Color32(118, 130, 122, lightBlade ? (byte)86 : rim ? (byte)62 : (byte)23);
                }
            }
            var texture = new Texture2D(width, height, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point };
            texture.SetPixels32(pixels);
            texture.Apply(false, true);
            frames[frame] = Sprite.Create(
                texture,
                new Rect(0, 0, width, height),
                new Vector2(0.5f, 0.5f),
                pixelsPerUnit);
        }
        return frames;
    }

    private static Vector2 RotorAxis(float angle, int width, int height)
    {
        // Returns the unit direction to the point at this angle on the disc's ellipse, so the
        // blades squash like the disc. In a 64×14 frame, 45° points about 11° above horizontal.
        return new Vector2(
            Mathf.Cos(angle) * width * 0.48f,
            Mathf.Sin(angle) * height * 0.43f).normalized;
    }

    private void OnDestroy()
    {
        Release(mainFrames);
        Release(tailFrames);
    }

    private void Release(Sprite[] frames)
    {
        if (frames == null)
        {
            return;
        }
        foreach (Sprite frame in frames)
        {
            if (frame != null)
            {
                // The generated textures and sprites are destroyed here so they do not outlive the
                // component.
                Destroy(frame.texture);
                Destroy(frame);
            }
        }
    }
}

/// <summary>
/// Does nothing until Begin, which also enables the component. Once Arrived is set it stays idle
/// until Begin is called again.
/// </summary>
public sealed class RescuePathMover : MonoBehaviour
{
    public float Speed = 3.8f;

    private Rigidbody2D body;
    private Collider2D feet;
    private RuntimeNavMesh2D navigation;
    private NavMeshPath path;
    private Vector2 destination;
    private Vector3[] corners;
    private int corner;
    private float repathAt;
    private Transform facing;

    public bool Arrived { get; private set; }
    public bool HasPath { get; private set; }

    public void Begin(Vector2 point, RuntimeNavMesh2D nav, Transform facingRoot)
    {
        body = GetComponent<Rigidbody2D>();
        feet = GetComponent<Collider2D>();
        navigation = nav;
        facing = facingRoot;
        path = new NavMeshPath();
        destination = point;
        Arrived = false;
        // repathAt 0 forces a path query on the next FixedUpdate.
        repathAt = 0f;
        enabled = true;
    }

    public static bool TryPath(Vector2 from, Vector2 to, int agentType, NavMeshPath result)
    {
        var filter = new NavMeshQueryFilter { agentTypeID = agentType, areaMask = NavMesh.AllAreas };
        // The start may snap up to 0.5 onto the mesh but the target only up to 0.15. A partial
        // path counts as failure.
        return NavMesh.SamplePosition(from, out NavMeshHit start, 0.5f, filter)
               && NavMesh.SamplePosition(to, out NavMeshHit target, 0.15f, filter)
               && NavMesh.CalculatePath(start.position, target.position, filter, result)
               && result.status == NavMeshPathStatus.PathComplete;
    }

    private void FixedUpdate()
    {
        if (body == null || feet == null || Arrived)
        {
            return;
        }
        Vector2 position = feet.bounds.center;
        if (Vector2.Distance(position, destination) < 0.12f)
        {
            Arrived = true;
            body.linearVelocity = Vector2.zero;
            return;
        }
        if (navigation != null && navigation.IsUpdating)
        {
            body.linearVelocity = Vector2.zero;
            return;
        }
        if (Time.time >= repathAt)
        {
            repathAt = Time.time + 0.4f;
            HasPath = TryPath(position, destination,
                navigation != null ? navigation.Surface.agentTypeID : 0, path);
            corners = HasPath ? path.corners : null;
            // Index 1 skips the first corner, which is the sampled start point.
            corner = 1;
        }
        if (corners == null || corners.Length == 0)
        {
            body.linearVelocity = Vector2.zero;
            return;
        }
        // Corners already within 0.15 are skipped. After the last corner the body heads straight
        // for the destination.
        while (corner < corners.Length && Vector2.Distance(position, corners[corner]) < 0.15f)
        {
            corner++;
        }
        Vector2 target = corner < corners.Length ? (Vector2)corners[corner] : destination;
        Vector2 direction = target - position;
        // Dividing by the step time asks to close the whole gap in one step, capped at Speed. With
        // a 0.02 s step and 0.05 left, velocity is 2.5, so the body lands on the target instead of
        // overshooting.
        body.linearVelocity = Vector2.ClampMagnitude(direction / Time.fixedDeltaTime, Speed);
        if (facing != null && Mathf.Abs(direction.x) > 0.05f)
        {
            Vector3 scale = facing.localScale;
            // Turns the facing root's x scale toward the direction of travel; x movement under
            // 0.05 is ignored, so vertical moves keep the last facing.
            scale.x = Mathf.Abs(scale.x) * Mathf.Sign(direction.x);
            facing.localScale = scale;
        }
    }

    private void OnDisable()
    {
        if (body != null)
        {
            body.linearVelocity = Vector2.zero;
        }
    }
}
