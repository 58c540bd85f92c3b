/*
 * Holds an energy value clamped to 0..maxEnergy that starts full. It drains every frame unless
 * DrainSuspended is set and rises through Recharge. Every change goes through SetEnergy, which
 * raises OnEnergyChanged on a real change and OnEnergyDepleted once on reaching zero.
 */
using System;
using UnityEngine;

public class LighthouseEnergy : MonoBehaviour
{
    [SerializeField, Min(1f)] private float maxEnergy = 100f;
    [SerializeField, Min(0f)] private float energyDrainPerSecond = 2f;
    [SerializeField] private float currentEnergy;

    public float CurrentEnergy => currentEnergy;
    public float MaxEnergy => maxEnergy;
    public float NormalizedEnergy => currentEnergy / maxEnergy;
    public bool IsDepleted => currentEnergy <= 0f;
    public bool DrainSuspended { get; set; }

    public event Action<float> OnEnergyChanged;
    public event Action OnEnergyDepleted;

    private void Awake()
    {
        currentEnergy = maxEnergy;
    }

    private void Update()
    {
        DrainEnergy(energyDrainPerSecond * Time.deltaTime);
    }

    public void Recharge(float amount)
    {
        if (amount <= 0f) return;
        SetEnergy(currentEnergy + amount);
    }

    public void DrainEnergy(float amount)
    {
        if (DrainSuspended || amount <= 0f) return;
        SetEnergy(currentEnergy - amount);
    }

    private void SetEnergy(float newEnergy)
    {
        var clampedEnergy = Mathf.Clamp(newEnergy, 0f, maxEnergy);
        // Skipping unchanged values keeps the events quiet at the limits: at 1 with a drain of 2
        // the value clamps to 0 and fires both events, and later drains clamp to 0 again and fire
        // nothing.
        if (clampedEnergy == currentEnergy) return;
        var wasDepleted = IsDepleted;

        currentEnergy = clampedEnergy;
        OnEnergyChanged?.Invoke(currentEnergy);
        if (!wasDepleted && IsDepleted) OnEnergyDepleted?.Invoke();
    }

    private void OnValidate()
    {
        maxEnergy = Mathf.Max(1f, maxEnergy);
        energyDrainPerSecond = Mathf.Max(0f, energyDrainPerSecond);
        currentEnergy = Mathf.Clamp(currentEnergy, 0f, maxEnergy);
    }
}
