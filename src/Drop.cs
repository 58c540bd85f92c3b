/*
 * Drops a crate from where it is placed to a target. At each fixed step it sweeps the crate's box
 * along the path, and any player or zombie in the way takes infinite damage. On landing the crate
 * becomes a navmesh obstacle with a pickup trigger. Interact then plays a hop-and-fade, destroys
 * the crate and raises onFinishInteract. The hasLanded and interacting flags gate both entry
 * points: Fall acts only before landing, Interact only after it, and each at most once.
 */
using System.Collections.Generic;
using DefaultNamespace.Global;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using Zombie;

public sealed class Drop : MonoBehaviour
{
    /// <summary>
    /// End point of the fall; with none assigned, Fall does nothing.
    /// </summary>
    [SerializeField] private Transform target;
    [SerializeField] private SpriteRenderer spriteRenderer;
    [SerializeField] private Sprite landedSprite;
    [SerializeField, Min(0.01f)] private float fallDuration = 1.2f;
    [SerializeField, Min(0f)] private float swayAngle = 8f;
    [SerializeField] private CircleCollider2D pickupTrigger;
    [SerializeField, Min(0f)] private float jumpHeight = 0.35f;
    [SerializeField, Min(0.01f)] private float interactDuration = 0.45f;
    [SerializeField] private UnityEvent onFinishInteract = new UnityEvent();
    /// <summary>
    /// Holds whichever tween is current, the fall or the pickup sequence, so OnDestroy can kill it.
    /// </summary>
    private Tween animationTween;
    private bool interacting;
    private bool hasLanded;
    /// <summary>
    /// Size and offset are copied onto the generated collider in Awake only.
    /// </summary>
    [SerializeField] private Vector2 crateColliderSize = new(1.625f, 1.75f);
    [SerializeField] private Vector2 crateColliderOffset = new(0f, -0.04f);
    private BoxCollider2D crateCollider;
    private readonly List<RaycastHit2D> fallHits = new();

    private void Awake()
    {
        // The obstacle collider is built at runtime under the sprite's transform and stays
        // inactive until landing, so the crate blocks nothing while it falls.
        var colliderObject = new GameObject("Crate Collider");
        colliderObject.layer = LayerMask.NameToLayer("Obstacle");
        colliderObject.transform.SetParent(spriteRenderer.transform, false);
        crateCollider = colliderObject.AddComponent<BoxCollider2D>();
        crateCollider.offset = crateColliderOffset;
        crateCollider.size = crateColliderSize;

        var modifier = colliderObject.AddComponent<NavMeshPlus.Components.NavMeshModifier>();
        modifier.overrideArea = true;
        modifier.area = 1;
        colliderObject.SetActive(false);
    }

    private void SetCrateObstacleActive(bool active)
    {
        crateCollider.gameObject.SetActive(active);
        RequestNavigationRebuild();
    }

    private static void RequestNavigationRebuild()
    {
        foreach (var navMesh in FindObjectsByType<RuntimeNavMesh2D>())
            navMesh.RequestRebuild();
    }

    /// <summary>
    /// Casts the obstacle collider's world-space box along one step of movement; the cast only
    /// reads the collider's geometry, so it works while the collider is inactive, and trigger
    /// colliders count as hits.
    /// </summary>
    private void CrushCharacters(Vector2 movement)
    {
        var colliderTransform = crateCollider.transform;
        var center = (Vector2)colliderTransform.TransformPoint(crateCollider.offset);
        // A negative lossy scale from flipping is made positive so the cast size stays valid.
        var size = Vector2.Scale(crateCollider.size, colliderTransform.lossyScale);
        size = new Vector2(Mathf.Abs(size.x), Mathf.Abs(size.y));
        var filter = new ContactFilter2D { useTriggers = true };
        Physics2D.BoxCast(center, size, colliderTransform.eulerAngles.z, movement.normalized, filter,
            fallHits, movement.magnitude);

        foreach (var hit in fallHits)
        {
            if (hit.collider == null) continue;
            // A hit with a PlayerHealth among its parents is damaged only as a player; otherwise a
            // Zombie parent, if there is one, takes the damage.
            var player = hit.collider.GetComponentInParent<PlayerHealth>();
            if (player != null)
                player.Damage(float.PositiveInfinity);
            else
                hit.collider.GetComponentInParent<Zombie.Zombie>()?.ApplyDamage(float.PositiveInfinity);
        }
    }

    [ContextMenu("Debug/Call Airdrop")]
    private void CallAirdropFromInspector()
    {
        if (Application.isPlaying && isActiveAndEnabled)
            Fall();
    }

    public void Fall()
    {
        // Calls are ignored while a tween is active, during pickup, or after landing.
        if (interacting || hasLanded || target == null || animationTween.IsActive())
            return;
        MusicSystem.PlaySfx(SoundId.ButtonClick, true);
        MusicSystem.PlaySfx(SoundId.AirdropIncoming, false);
        Vector3 start = transform.position, to = target.position;
        Quaternion initialRotation = transform.localRotation;
        animationTween = DOVirtual.Float(0f, 1f, fallDuration, progress =>
            {
                Vector3 position = Vector3.Lerp(start, to, progress);
                // The cast uses the gap from the current position to the new one, taken before
                // moving, so it covers exactly the path of this step.
                CrushCharacters(position - transform.position);
                transform.position = position;
                // One full sway cycle over the fall: with swayAngle 8 the tilt is 8° at progress
                // 0.25, 0° at 0.5, −8° at 0.75 and 0° at the end.
                float angle = swayAngle * Mathf.Sin(progress * 2f * Mathf.PI);
                transform.localRotation = initialRotation * Quaternion.Euler(0, 0, angle);
            })
            .SetEase(Ease.Linear)
            .SetUpdate(UpdateType.Fixed)
            .OnComplete(() =>
            {
                transform.localRotation = initialRotation;
                if (landedSprite != null) spriteRenderer.sprite = landedSprite;
                hasLanded = true;
                SetCrateObstacleActive(true);
                MusicSystem.PlaySfx(SoundId.CrateLand, false);
                if (pickupTrigger != null) pickupTrigger.enabled = true;
            });
    }

    public void Interact()
    {
        if (!hasLanded || interacting) return;
        interacting = true;
        // The obstacle is removed, with its own navmesh rebuild, before the hop starts.
        SetCrateObstacleActive(false);
        if (pickupTrigger != null) pickupTrigger.enabled = false;
        var sequence = DOTween.Sequence();
        // With the default 0.45 s, the crate rises by jumpHeight in 0.18 s and drops back in 0.27
        // s, while the fade runs over the full 0.45 s from time 0.
        float jumpTime = interactDuration * 0.4f;
        float baseY = transform.position.y;
        sequence.Append(transform.DOMoveY(baseY + jumpHeight, jumpTime).SetEase(Ease.OutQuad));
        sequence.Append(transform.DOMoveY(baseY, interactDuration - jumpTime).SetEase(Ease.InQuad));
        sequence.Insert(0, spriteRenderer.DOFade(0f, interactDuration).SetEase(Ease.Linear));
        animationTween = sequence.OnComplete(() =>
        {
            // Deactivating triggers OnDisable, which skips a rebuild because interacting is set.
            gameObject.SetActive(false);
            Destroy(gameObject);
            MusicSystem.PlaySfx(SoundId.Pickup, false);
            onFinishInteract.Invoke();
        });
    }

    private void OnEnable()
    {
        // A landed crate's obstacle appears or vanishes with the object, so the navmesh is
        // rebuilt; during Interact the obstacle has already been removed.
        if (hasLanded && !interacting)
            RequestNavigationRebuild();
    }

    private void OnDisable()
    {
        if (hasLanded && !interacting)
            RequestNavigationRebuild();
    }

    private void OnDestroy() => animationTween?.Kill();
}
