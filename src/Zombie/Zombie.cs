using System;
using DefaultNamespace.Entity;
using DefaultNamespace.Global;
using UnityEngine;
using UnityEngine.AI;

namespace Zombie
{
    /// <summary>
    /// Goes for the nearest standing fence and hits it at its closest repair point; once that fence
    /// is down, goes for the player. Walks the runtime navmesh's path when there is one.
    /// </summary>
    public sealed class Zombie : MonoBehaviour, IDamageable
    {
        [SerializeField, Min(1)] private int health = 60;
        [SerializeField, Min(0)] private float speed = 0.8f;
        [SerializeField, Min(0)] private int fenceDamage = 10;
        [SerializeField, Min(0)] private float playerDamage = 10f;
        [SerializeField, Min(0.05f)] private float attackInterval = 1f;
        [SerializeField, Min(0.05f)] private float attackRange = 0.45f;
        private Fence fence;
        private PlayerHealth player;
        private RuntimeNavMesh2D navigation;
        private NavMeshPath path;
        private Vector3[] corners;
        private int corner;
        private float repathAt, nextAttack, flashUntil;
        private SpriteRenderer sprite;
        private Color baseColor;

        /// <summary>
        /// Raised once for every zombie whose health reaches zero.
        /// </summary>
        public static event Action Died;

        public ZombieModel Model { get; private set; }

        private void Awake()
        {
            Model = new ZombieModel { Health = health };
            sprite = GetComponentInChildren<SpriteRenderer>();
            baseColor = sprite.color;
        }

        private void Start()
        {
            player = FindAnyObjectByType<PlayerHealth>();
            navigation = FindAnyObjectByType<RuntimeNavMesh2D>();
            // The fence whose closest repair point is nearest at spawn; fences already down are
            // skipped, and with none standing the zombie goes straight for the player.
            float nearest = float.PositiveInfinity;
            foreach (var candidate in FindObjectsByType<Fence>(FindObjectsSortMode.None))
            {
                float distance = Vector2.Distance(transform.position, candidate.ClosestRepairPoint(transform.position));
                if (candidate.IsDestroyed || distance >= nearest) continue;
                nearest = distance;
                fence = candidate;
            }
        }

        /// <summary>
        /// Hits after death and damage that is not above 0 (NaN too) are ignored. Damage is compared
        /// as a float before any rounding, so infinite damage (a landing crate) kills on every
        /// platform instead of passing through an undefined int conversion. Death turns the
        /// colliders off at once and removes the object after the 0.12 s flash.
        /// </summary>
        public void ApplyDamage(float damage)
        {
            if (Model.Health <= 0 || !(damage > 0f)) return;
            Model.Health = damage >= Model.Health ? 0 : Model.Health - Mathf.RoundToInt(damage);
            flashUntil = Time.time + 0.12f;
            sprite.color = Color.white;
            if (Model.Health > 0) return;
            foreach (var part in GetComponentsInChildren<Collider2D>()) part.enabled = false;
            Died?.Invoke();
            Destroy(gameObject, 0.12f);
        }

        private void Update()
        {
            if (Time.time >= flashUntil) sprite.color = baseColor;
            bool atFence = fence && !fence.IsDestroyed;
            if (Model.Health <= 0 || !atFence && !player) return;
            Vector3 goal = atFence ? fence.ClosestRepairPoint(transform.position) : player.transform.position;
            if (Vector2.Distance(transform.position, goal) > attackRange)
            {
                transform.position = Vector2.MoveTowards(transform.position, NextCorner(goal), speed * Time.deltaTime);
                return;
            }
            // In reach the first hit lands at once, then one every attackInterval.
            if (Time.time < nextAttack) return;
            nextAttack = Time.time + attackInterval;
            if (atFence) fence.ApplyDamage(fenceDamage, transform);
            else player.Damage(playerDamage);
        }

        /// <summary>
        /// The next corner of the navmesh path to goal, requeried every 0.5 s but not while the
        /// navmesh rebuilds. Without navigation or a complete path the zombie walks straight at goal.
        /// </summary>
        private Vector3 NextCorner(Vector3 goal)
        {
            if (navigation == null) return goal;
            if (Time.time >= repathAt && !navigation.IsUpdating)
            {
                repathAt = Time.time + 0.5f;
                path ??= new NavMeshPath();
                // corners[0] is the start, so walking begins at corner 1.
                corners = RescuePathMover.TryPath(transform.position, goal, navigation.Surface.agentTypeID, path) ? path.corners : null;
                corner = 1;
            }
            while (corners != null && corner < corners.Length && Vector2.Distance(transform.position, corners[corner]) < 0.1f) corner++;
            return corners != null && corner < corners.Length ? corners[corner] : goal;
        }
    }

    /// <summary>
    /// A zombie's state that weapons read; Health is 0 once it is dead.
    /// </summary>
    public sealed class ZombieModel
    {
        public int Health;
    }
}
