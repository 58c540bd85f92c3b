/*
 * Aims and fires a hitscan pistol for an owner that calls UpdateAim every frame. While aiming is
 * allowed, a weapon sprite is kept 0.43 units from the owner, pointing at the mouse in world
 * space. A left click casts a 14-unit ray and damages a TrainingDummy or a LighthouseZombie, and a
 * coroutine spawns the muzzle flash, the impact and the moving tracer. OnGUI draws a pixel
 * crosshair at the cursor, which spreads for 0.13 seconds after each shot and turns orange if the
 * shot hit.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

public sealed class LighthousePistol : MonoBehaviour
{
    [SerializeField, Min(1)] private int damage = 25;
    [SerializeField] private SpriteRenderer weaponPrefab;
    [SerializeField] private GameObject flashPrefab;
    [SerializeField] private GameObject tracerPrefab;
    [SerializeField] private ParticleSystem impactPrefab;
    private Vector2 cursor;
    private bool aiming;
    private float recoilUntil;
    private bool hitTarget;
    private SpriteRenderer weapon;

    private void Awake()
    {
        // The weapon is spawned under this object's parent, not under this object, so OnDestroy
        // has to remove it separately.
        if (weaponPrefab) weapon = Instantiate(weaponPrefab, transform.parent);
    }

    public void UpdateAim(bool enabled)
    {
        var mouse = Mouse.current;
        var camera = Camera.main;
        aiming = enabled && mouse != null && camera != null;
        if (weapon) weapon.gameObject.SetActive(aiming);
        if (!aiming) return;
        cursor = mouse.position.ReadValue();
        Vector2 direction = (Vector2)camera.ScreenToWorldPoint(cursor) - (Vector2)transform.position;
        // A cursor right over the owner gives no usable direction, so the weapon stays put and no
        // shot is fired.
        if (direction.sqrMagnitude < 0.0001f) return;
        direction.Normalize();
        if (weapon) weapon.transform.position = transform.position + (Vector3)(direction * 0.43f);
        if (weapon) weapon.transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
        if (!mouse.leftButton.wasPressedThisFrame) return;
        hitTarget = Fire(direction);
        recoilUntil = Time.unscaledTime + 0.13f;
    }

    /// <summary>
    /// Returns true only when damage was applied. A miss, or a hit on a collider with neither
    /// component, returns false. A collider that has both components only damages the dummy.
    /// </summary>
    public bool Fire(Vector2 direction)
    {
        if (direction.sqrMagnitude < 0.0001f) return false;
        MusicSystem.PlaySfx(SoundId.Pistol, false);
        direction.Normalize();
        RaycastHit2D hit = Physics2D.Raycast(transform.position, direction, 14f);
        Vector2 muzzle = (Vector2)transform.position + direction * 0.76f;
        Vector2 end = hit.collider ? hit.point : (Vector2)transform.position + direction * 14f;
        StartCoroutine(ShowShot(muzzle, end, direction, hit.collider != null));
        if (!hit.collider) return false;
        if (hit.collider.TryGetComponent(out TrainingDummy dummy))
        {
            dummy.TakeHit(this.damage);
            return true;
        }
        if (hit.collider.TryGetComponent(out LighthouseZombie zombie))
        {
            zombie.TakeHit(this.damage);
            return true;
        }
        return false;
    }

    private IEnumerator ShowShot(Vector2 muzzle, Vector2 end, Vector2 direction, bool impact)
    {
        // The flash removes itself after 0.075 seconds.
        if (flashPrefab) Destroy(Instantiate(flashPrefab, muzzle, flashPrefab.transform.rotation), 0.075f);
        if (impact && impactPrefab) Instantiate(impactPrefab, end, Quaternion.identity).Play();
        if (tracerPrefab)
        {
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            GameObject tracer = Instantiate(tracerPrefab, muzzle, Quaternion.Euler(0, 0, angle));
            // Scheduled removal after 0.35 seconds, a fallback if the coroutine stops before its
            // loop ends.
            Destroy(tracer, 0.35f);
            // Travel is 95 units per second, clamped: a miss runs 13.24 units from the muzzle,
            // which gives 0.139, held to 0.11 seconds.
            float duration = Mathf.Clamp(Vector2.Distance(muzzle, end) / 95f, 0.035f, 0.11f);
            // The loop also ends early if something else destroys the tracer.
            for (float time = 0; time < duration && tracer; time += Time.deltaTime)
            {
                tracer.transform.position = Vector2.Lerp(muzzle, end, time / duration);
                yield return null;
            }
            if (tracer) Destroy(tracer);
        }
    }

    private void OnDestroy()
    {
        if (weapon) Destroy(weapon.gameObject);
    }

    private void OnGUI()
    {
        if (!aiming || Event.current.type != EventType.Repaint) return;
        Color previous = GUI.color;
        int x = Mathf.RoundToInt(cursor.x);
        // Input System screen positions start at the bottom left, and IMGUI starts at the top
        // left, so y is flipped. With a screen height of 600, a cursor at y = 50 is drawn at 550.
        int y = Screen.height - Mathf.RoundToInt(cursor.y);
        bool recoil = Time.unscaledTime < recoilUntil;
        // The four arms sit 4 pixels from the centre, or 7 during recoil.
        int space = recoil ? 7 : 4;
        Color ink = recoil && hitTarget ? new Color(1, 0.49f, 0.31f) : new Color(1, 0.88f, 0.61f);
        // Draws a dark rectangle one pixel larger on every side first, then the colored bar on
        // top, giving each bar an outline.
        void PixelBar(int left, int top, int width, int height)
        {
            GUI.color = new Color(0.09f, 0.07f, 0.12f);
            GUI.DrawTexture(new Rect(left - 1, top - 1, width + 2, height + 2), Texture2D.whiteTexture);
            GUI.color = ink;
            GUI.DrawTexture(new Rect(left, top, width, height), Texture2D.whiteTexture);
        }
        PixelBar(x - space - 6, y - 1, 6, 2);
        PixelBar(x + space, y - 1, 6, 2);
        PixelBar(x - 1, y - space - 6, 2, 6);
        PixelBar(x - 1, y + space, 2, 6);
        PixelBar(x - 1, y - 1, 2, 2);
        GUI.color = previous;
    }
}
