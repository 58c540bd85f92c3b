/*
 * Moves the player's rigidbody from Input System move and sprint messages, with a stamina-limited
 * sprint. Each physics step first updates sprint and stamina, then sets the velocity from the
 * stored move vector. Stamina drains while sprinting. It recovers only after a delay with no
 * sprinting, and StaminaChanged reports it as a fraction of the maximum. An optional left boundary
 * keeps the body from being driven past a world x.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(Rigidbody2D), typeof(PlayerInput))]
public sealed class PlayerMovement : MonoBehaviour
{
    [SerializeField] private Rigidbody2D rb;
    [SerializeField] private float speed;
    [Header("Sprint")]
    [SerializeField, Min(1f)] private float sprintMultiplier = 1.6f;
    [SerializeField, Min(0.01f)] private float maxStamina = 10f;
    [SerializeField, Min(0.01f)] private float staminaDrainPerSecond = 2f;
    [SerializeField, Min(0.01f)] private float staminaRecoveryPerSecond = 3f;
    [SerializeField, Min(0f)] private float staminaRecoveryDelay = 0.75f;
    [SerializeField] private bool restrictLeftBoundary;
    [SerializeField] private float leftBoundary;
    private Vector2 movementVector;
    private bool sprintHeld;
    private float recoveryDelayRemaining;
    private bool exhausted;

    public float CurrentStamina { get; private set; }
    public float MaxStamina => maxStamina;
    public bool IsSprinting { get; private set; }
    public event System.Action<float> StaminaChanged;
    private void Awake()
    {
        if (rb == null) rb = GetComponent<Rigidbody2D>();
        // CurrentStamina starts at zero, so this always raises StaminaChanged with a full bar.
        SetStamina(maxStamina);
    }

    private void OnDisable()
    {
        movementVector = Vector2.zero;
        sprintHeld = false;
        IsSprinting = false;
        if (rb != null) rb.linearVelocity = Vector2.zero;
    }

    private void OnMove(InputValue value) =>
        movementVector = Vector2.ClampMagnitude(value.Get<Vector2>(), 1f);

    private void OnSprint(InputValue value)
    {
        sprintHeld = value.isPressed;
        // Releasing sprint clears exhaustion, so after running dry the player must press sprint
        // again.
        if (!sprintHeld) exhausted = false;
    }

    private void FixedUpdate()
    {
        UpdateSprint(Time.fixedDeltaTime);
        ApplyMovement();
    }

    private void UpdateSprint(float deltaTime)
    {
        // Sprinting requires actual movement, so holding sprint while standing still drains
        // nothing.
        IsSprinting = sprintHeld && !exhausted && CurrentStamina > 0f &&
            movementVector.sqrMagnitude > 0f;
        if (IsSprinting)
        {
            SetStamina(Mathf.Max(0f, CurrentStamina - staminaDrainPerSecond * deltaTime));
            // With a drain of 2 per second and a maximum of 10, a full bar gives 5 seconds of
            // sprint, and each sprinting step restarts the recovery delay.
            recoveryDelayRemaining = staminaRecoveryDelay;
            exhausted = CurrentStamina <= 0f;
            return;
        }

        RecoverStamina(deltaTime);
    }

    private void RecoverStamina(float deltaTime)
    {
        recoveryDelayRemaining = Mathf.Max(0f, recoveryDelayRemaining - deltaTime);
        if (recoveryDelayRemaining <= 0f)
            SetStamina(Mathf.Min(maxStamina, CurrentStamina + staminaRecoveryPerSecond * deltaTime));
    }

    private void SetStamina(float value)
    {
        if (CurrentStamina == value) return;
        CurrentStamina = value;
        // The value is sent as a fraction of maxStamina, so 7.5 of 10 reports 0.75.
        StaminaChanged?.Invoke(value / maxStamina);
    }

    private void ApplyMovement()
    {
        float movementSpeed = IsSprinting ? speed * sprintMultiplier : speed;
        Vector2 desiredVelocity = movementVector * movementSpeed;
        if (restrictLeftBoundary && desiredVelocity.x < 0f)
        {
            // Leftward speed is capped so one step lands on the boundary at most: 0.3 units away
            // with a 0.02 s step caps it at -15.
            float distance = Mathf.Max(0f, rb.position.x - leftBoundary);
            desiredVelocity.x = Mathf.Max(desiredVelocity.x,
                -distance / Time.fixedDeltaTime);
        }
        rb.linearVelocity = desiredVelocity;
    }
}
