// Stand-in for UnityEngine.Rigidbody2D: a dynamic body without gravity that Physics2D moves by its velocity each fixed step.
namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 linearVelocity { get; set; }

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }
    }
}
