/*
 * Drives the player's hand transform: it rotates the hand to an aim angle, pushes it back along
 * its aim axis as a recoil that eases out, and animates a temporary reload hand and magazine.
 * Awake records the rest local position, and recoil, aim direction and reload pose are all
 * measured from it. BeginReload creates two sibling sprites under the hand's parent on first use.
 * LateUpdate then poses them from elapsed time until EndReload or OnDisable hides them.
 * SortGroundProp places a prop in front of or behind the body by comparing the feet height with
 * the prop's ground line.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class PlayerHand : MonoBehaviour
{
    [SerializeField] private Collider2D playerFeet;
    [SerializeField] private SpriteRenderer playerBody;
    [SerializeField] private SpriteRenderer gripSprite;
    [SerializeField, Min(0f)] private float recoilDistance = 0.12f;
    [SerializeField, Min(0.01f)] private float recoilRecoveryTime = 0.09f;
    private Vector3 restPosition;
    private float recoilRemaining;
    /// <summary>
    /// Without a feet collider, the feet are taken as a fixed offset below this transform's world
    /// position.
    /// </summary>
    public float FeetY => playerFeet != null ? playerFeet.bounds.center.y : transform.position.y - 0.8f;

    public void SortGroundProp(SpriteRenderer prop, float groundY)
    {
        if (playerBody != null)
            prop.sortingOrder = playerBody.sortingOrder + (FeetY <= groundY ? -1 : 1);
    }
    private SpriteRenderer reloadHand;
    private SpriteRenderer reloadMagazine;
    private SpriteRenderer reloadWeapon;
    private Vector2 reloadWellOffset;
    private float reloadStartedAt;
    private float reloadDuration;

    private void Awake() => restPosition = transform.localPosition;

    public Vector2 DirectionTo(Vector3 worldPosition) =>
        (Vector2)(transform.parent.InverseTransformPoint(worldPosition) - restPosition);

    public void SetAngle(float angle)
    {
        transform.localRotation = Quaternion.Euler(0f, 0f, angle);
        // Recoil is reapplied so the backward offset follows the new aim axis.
        ApplyRecoil();
    }

    public void KickBack()
    {
        // Each shot restarts recovery at full distance instead of stacking onto an earlier kick.
        recoilRemaining = recoilRecoveryTime;
        ApplyRecoil();
    }

    private void LateUpdate()
    {
        if (recoilRemaining > 0f)
        {
            recoilRemaining = Mathf.Max(0f, recoilRemaining - Time.deltaTime);
            ApplyRecoil();
        }
        if (reloadWeapon != null)
            RefreshReloadPose();
    }

    private void OnDisable()
    {
        recoilRemaining = 0f;
        transform.localPosition = restPosition;
        EndReload();
    }

    private void ApplyRecoil()
    {
        // The offset shrinks linearly; with 0.045 of 0.09 seconds left, 0.12 becomes 0.06.
        float distance = recoilDistance * (recoilRemaining / recoilRecoveryTime);
        transform.localPosition = restPosition - transform.localRotation * Vector3.right * distance;
    }

    public void BeginReload(SpriteRenderer weapon, Sprite magazine, Vector2 wellOffset, float duration)
    {
        if (gripSprite == null || duration <= 0f)
            return;

        // Both sprites are created together and reused, so reloadMagazine is set whenever
        // reloadHand is.
        if (reloadHand == null)
        {
            reloadHand = CreateReloadSprite("Reload hand", gripSprite.sprite);
            reloadHand.transform.localScale = Vector3.one * 0.88f;
            reloadMagazine = CreateReloadSprite("Replacement magazine", magazine);
        }
        reloadWeapon = weapon;
        reloadWellOffset = wellOffset;
        reloadStartedAt = Time.time;
        reloadDuration = duration;
        reloadHand.sortingOrder = gripSprite.sortingOrder + 1;
        reloadMagazine.sortingOrder = weapon.sortingOrder - 2;
        reloadMagazine.sprite = magazine;
        reloadMagazine.flipY = weapon.flipY;
        reloadMagazine.transform.localScale = weapon.transform.localScale;
        RefreshReloadPose();
    }

    public void EndReload()
    {
        reloadWeapon = null;
        if (reloadHand == null)
            return;
        // The sprites are only hidden and stay alive for the next reload.
        reloadHand.enabled = reloadMagazine.enabled = false;
    }

    private SpriteRenderer CreateReloadSprite(string label, Sprite sprite)
    {
        var child = new GameObject(label);
        // They are siblings of the hand, so hand rotation and recoil do not move them.
        child.transform.SetParent(transform.parent, false);
        var renderer = child.AddComponent<SpriteRenderer>();
        renderer.sprite = sprite;
        renderer.enabled = false;
        renderer.sharedMaterial = gripSprite.sharedMaterial;
        renderer.sortingLayerID = gripSprite.sortingLayerID;
        return renderer;
    }

    private void RefreshReloadPose()
    {
        // BeginReload rejects a zero duration, so the division is safe; for a 2 s reload the hand
        // shows from 0.34 s to 1.92 s and the magazine vanishes at 1.42 s.
        float progress = Mathf.Clamp01((Time.time - reloadStartedAt) / reloadDuration);
        reloadHand.enabled = progress >= 0.17f && progress < 0.96f;
        reloadMagazine.enabled = reloadHand.enabled && progress < 0.71f;
        if (!reloadHand.enabled)
            return;

        Transform parent = transform.parent, weapon = reloadWeapon.transform;
        Vector3 well = parent.InverseTransformPoint(weapon.TransformPoint(reloadWellOffset));
        // Well and drop direction are taken into the parent's space; a vertically flipped weapon
        // points its down the other way.
        Vector3 drop = parent.InverseTransformVector(weapon.TransformVector(Vector3.down)).normalized;
        if (reloadWeapon.flipY) drop = -drop;
        Vector3 rest = restPosition + new Vector3(-.34f, -.18f), grip = well + drop * .48f, extraction = well + drop * .12f;
        // Rest to grip over 17–48%, grip to extraction over 48–73%, a hold at extraction until
        // 79%, then back to rest by 96%.
        Vector3 handPosition = progress < .48f ? SmoothMove(rest, grip, .17f, .48f, progress)
            : progress < .73f ? SmoothMove(grip, extraction, .48f, .73f, progress)
            : SmoothMove(extraction, rest, .79f, .96f, progress);
        reloadHand.transform.localPosition = handPosition;
        reloadMagazine.transform.SetLocalPositionAndRotation(
            handPosition - drop * .16f,
            transform.localRotation);
    }

    private static Vector3 SmoothMove(Vector3 from, Vector3 to, float start, float end, float progress) =>
        Vector3.Lerp(from, to, Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(start, end, progress)));
}
