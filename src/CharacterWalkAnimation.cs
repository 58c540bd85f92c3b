using UnityEngine;

/// <summary>
/// Converts transform movement into the animator's moving flag and flips
/// the sprite toward the direction of travel.
/// </summary>
[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(SpriteRenderer))]
public sealed class CharacterWalkAnimation : MonoBehaviour
{
    private static readonly int Moving = Animator.StringToHash("Moving");

    private Animator animator;
    private SpriteRenderer sprite;
    private Vector2 previousPosition;

    /// <summary>
    /// Resets the last position on enable, so a move made while disabled is not read as walking.
    /// </summary>
    private void OnEnable()
    {
        animator = GetComponent<Animator>();
        sprite = GetComponent<SpriteRenderer>();
        previousPosition = transform.position;
    }

    private void LateUpdate()
    {
        var position = (Vector2)transform.position;
        Vector2 movement = position - previousPosition;
        previousPosition = position;
        // The squared threshold equals 0.001 units of movement per frame.
        animator.SetBool(Moving, movement.sqrMagnitude > 0.000001f);
        // Keeps the last facing when movement is mostly vertical.
        if (Mathf.Abs(movement.x) > 0.001f)
        {
            sprite.flipX = movement.x < 0f;
        }
    }
}
