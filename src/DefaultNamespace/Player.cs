using DefaultNamespace.Entity;
using UnityEngine;

namespace DefaultNamespace
{
    /// <summary>
    /// Base of the player: finds what takes the player's damage on this object.
    /// </summary>
    public abstract class Player : MonoBehaviour
    {
        private IDamageable health;

        public IDamageable Health => health;

        /// <summary>
        /// True when a separate component moves the player; the base moves nothing itself.
        /// </summary>
        protected virtual bool UsesExternalMovement => false;

        protected virtual void Awake()
        {
            health = GetComponent<IDamageable>();
        }
    }
}
