/*
 * A target with 100 health that flashes white for 0.15 s per hit and refills after a pause at
 * zero. Its tint runs from dark to warm as health rises, reaching the halfway colour at 50, and it
 * shows its health above itself.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer), typeof(Collider2D))]
public sealed class TrainingDummy : MonoBehaviour
{
    private const int MaxHealth = 100;
    private SpriteRenderer sprite;
    public int Health { get; private set; } = MaxHealth;
    private float flashUntil;
    private void Awake() => sprite = GetComponent<SpriteRenderer>();

    public void TakeHit(int damage)
    {
        Health = Mathf.Max(0, Health - damage);
        flashUntil = Time.time + 0.15f;
    }
    private void Update()
    {
        // Refills 1.4 s after the last hit at zero, 1.25 s after its flash ends. A hit in that
        // window restarts the wait.
        if (Health == 0 && Time.time >= flashUntil + 1.25f)
            Health = MaxHealth;
        sprite.color = Time.time < flashUntil ? Color.white : Color.Lerp(new Color(0.29f, 0.24f, 0.25f), new Color(0.85f, 0.45f, 0.32f), Health / (float)MaxHealth);
    }
    private void OnGUI()
    {
        var camera = Camera.main; if (!camera) return;
        var point = camera.WorldToScreenPoint(transform.position + Vector3.up * 0.58f);
        // Screen y is flipped because WorldToScreenPoint measures from the bottom of the screen
        // while GUI rects measure from the top.
        GUI.Label(new Rect(point.x - 27f, Screen.height - point.y - 12f, 65f, 22f), $"{Health}/{MaxHealth}");
    }
}
