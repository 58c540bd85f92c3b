/*
 * Plays a short ejected-magazine effect. A sprite styled like the weapon drops to the owner's
 * feet, tilts, bounces slightly, makes a landing sound, then fades and destroys itself after 1.02
 * s. Play rolls every trajectory value once, and Update derives each frame's pose only from age.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

sealed class MagazineDrop : MonoBehaviour
{
    const float FadeStart = .72f, Lifetime = 1.02f;
    /// <summary>
    /// Range draws from this separate generator rather than from UnityEngine.Random.
    /// </summary>
    static readonly System.Random TrajectoryRandom = new();
    SpriteRenderer spriteRenderer;
    PlayerHand ownerHand;
    Vector3 origin, landing;
    float initialAngle, impactAngle, restingAngle;
    float fallTime, bounceTime, bounceDistance, bounceHeight;
    float age;
    bool hasImpacted;

    public static void Play(Sprite sprite, SpriteRenderer weapon, Vector3 origin, PlayerHand hand)
    {
        var drop = new GameObject(sprite.name);
        SceneManager.MoveGameObjectToScene(drop, weapon.gameObject.scene);
        drop.transform.SetPositionAndRotation(origin, weapon.transform.rotation);
        drop.transform.localScale = weapon.transform.lossyScale;
        var motion = drop.AddComponent<MagazineDrop>();
        motion.origin = origin;
        motion.ownerHand = hand;
        // Side is +1 when the weapon's right axis points toward +x and −1 when it is mirrored. The
        // landing offset, the tilt and the bounce all follow this sign.
        float side = Mathf.Sign(weapon.transform.TransformVector(Vector3.right).x);
        // The landing height is the hand's feet, or 0.8 below the origin when there is no hand. In
        // both cases it is at least 0.15 below the origin.
        float feetY = hand != null ? hand.FeetY : origin.y - .8f;
        motion.landing = new Vector3(origin.x + Range(.22f, .38f) * side,
            Mathf.Min(feetY, origin.y - .15f), origin.z);
        motion.initialAngle = drop.transform.eulerAngles.z;
        motion.impactAngle = motion.initialAngle + Range(35, 62) * side;
        // The resting angle is absolute and does not depend on the weapon's starting rotation.
        motion.restingAngle = Range(74, 93) * side;
        motion.fallTime = Range(.24f, .3f);
        motion.bounceTime = Range(.1f, .16f);
        motion.bounceDistance = Range(.07f, .15f) * side;
        motion.bounceHeight = Range(.06f, .13f);

        motion.spriteRenderer = drop.AddComponent<SpriteRenderer>();
        motion.spriteRenderer.sprite = sprite;
        motion.spriteRenderer.flipY = weapon.flipY;
        motion.spriteRenderer.sharedMaterial = weapon.sharedMaterial;
        motion.spriteRenderer.sortingLayerID = weapon.sortingLayerID;
        // Two orders below the weapon, so the magazine draws behind it.
        motion.spriteRenderer.sortingOrder = weapon.sortingOrder - 2;
    }

    static float Range(float min, float max) =>
        Mathf.Lerp(min, max, (float) TrajectoryRandom.NextDouble());

    void Update()
    {
        age += Time.deltaTime;
        if (age >= Lifetime)
        {
            Destroy(gameObject);
            return;
        }

        // The bounce stays at 0 until fallTime has passed. X moves linearly while Y follows fall²,
        // so the drop speeds up. The hop then adds a sine arc and a sideways drift.
        float fall = Mathf.Clamp01(age / fallTime);
        float bounce = Mathf.Clamp01((age - fallTime) / bounceTime);
        Vector3 position = Vector3.Lerp(origin, landing, fall * fall);
        position.x = Mathf.Lerp(origin.x, landing.x, fall) + bounceDistance * bounce;
        position.y += bounceHeight * Mathf.Sin(bounce * Mathf.PI);
        float angle = fall < 1
            ? Mathf.Lerp(initialAngle, impactAngle, fall)
            : Mathf.LerpAngle(impactAngle, restingAngle, bounce);
        transform.SetPositionAndRotation(position, Quaternion.Euler(0, 0, angle));

        if (fall >= 1)
        {
            if (!hasImpacted)
            {
                hasImpacted = true;
                MusicSystem.PlaySfx(SoundId.MagazineLand);
            }
            // Once the magazine has landed, its sorting is updated every frame against the landing
            // height.
            if (ownerHand != null)
                ownerHand.SortGroundProp(spriteRenderer, landing.y);
        }

        if (age > FadeStart)
        {
            Color color = spriteRenderer.color;
            // Alpha falls linearly from 1 at 0.72 s to 0 at 1.02 s.
            color.a = 1 - Mathf.InverseLerp(FadeStart, Lifetime, age);
            spriteRenderer.color = color;
        }
    }
}
