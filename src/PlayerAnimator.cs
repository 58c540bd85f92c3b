using UnityEngine;

/// <summary>
/// Анимация спрайта игрока. Кадры — готовые спрайты всего тела (idle и walk
/// раздельно): в движении цикл по walk в темпе скорости, в покое — idle.
/// Меняется только спрайт SpriteRenderer; позиция и вращение остаются
/// за физикой.
/// </summary>
public sealed class PlayerAnimator : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer bodyRenderer;

    [SerializeField]
    private Rigidbody2D body;

    /// <summary>Кадры покоя (спрайты всего тела).</summary>
    [SerializeField]
    private Sprite[] idleFrames;

    /// <summary>Кадры шага (спрайты всего тела).</summary>
    [SerializeField]
    private Sprite[] walkFrames;

    [SerializeField, Min(1f)]
    private float idleFramesPerSecond = 6f;

    [SerializeField, Min(1f)]
    private float walkFramesPerSecond = 10f;

    /// <summary>Скорость, при которой шаг идёт ровно с частотой walkFramesPerSecond.</summary>
    [SerializeField, Min(0.1f)]
    private float referenceWalkSpeed = 5f;

    private bool _walking;
    private float _frameTime;

    private void OnEnable()
    {
        _walking = false;
        _frameTime = 0f;
        ApplyFrame(idleFrames, idleFramesPerSecond);
    }

    private void LateUpdate()
    {
        // Ход против разворота (знак localScale.x) проигрывает цикл назад.
        // -0.05 — мёртвая зона от дрожания скорости.
        var velocity = body.linearVelocity;
        // 0.01 is a squared speed: below 0.1 units per second counts as standing. While walking
        // the pace scales with speed: at half of referenceWalkSpeed the walk plays 5 frames per
        // second with the default 10.
        bool walking = velocity.sqrMagnitude > 0.01f;
        float direction = walking && velocity.x * transform.localScale.x < -0.05f
            ? -1f
            : 1f;

        // Темп шага пропорционален скорости; при смене состояния цикл
        // начинается сначала.
        _frameTime = walking == _walking
            ? _frameTime + Time.deltaTime * direction * (walking
                ? velocity.magnitude / referenceWalkSpeed
                : 1f)
            : 0f;
        _walking = walking;

        ApplyFrame(
            walking ? walkFrames : idleFrames,
            walking ? walkFramesPerSecond : idleFramesPerSecond);
    }

    /// <summary>Выбирает спрайт текущего кадра набора: цикл длится
    /// frames.Length / framesPerSecond секунд.</summary>
    private void ApplyFrame(Sprite[] frames, float framesPerSecond)
    {
        // An empty set leaves the current sprite unchanged.
        if(frames.Length == 0)
            return;

        float cycle = frames.Length / framesPerSecond;
        // Repeat also wraps negative time, so backward play loops from the last frame: 8 frames at
        // 10 fps give a 0.8 s cycle, and −0.1 s becomes 0.7 s, frame 7.
        _frameTime = Mathf.Repeat(_frameTime, cycle);
        // Min guards against rounding landing exactly on frames.Length.
        int index = Mathf.Min(
            Mathf.FloorToInt(_frameTime * framesPerSecond),
            frames.Length - 1);
        var frame = frames[index];

        if(bodyRenderer.sprite != frame)
            bodyRenderer.sprite = frame;
    }
}
