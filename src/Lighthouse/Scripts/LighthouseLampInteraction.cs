/*
 * Checks in each LateUpdate whether the player's feet collider lies inside a box zone, reports
 * changes to PlayerLighthouseInteraction, and opens or toggles the minigame when the player
 * interacts. An outline sprite shows only while the player is in range and the minigame is closed,
 * and it samples the lamp sprite's texture rectangle through a material property block. Leaving
 * the zone or disabling the component closes an open minigame.
 */
using UnityEngine;

namespace Lighthouse.Scripts
{
    public sealed class LighthouseLampInteraction : MonoBehaviour
    {
        private static readonly int SourceRect = Shader.PropertyToID("_SourceRect");
        private static readonly int SuppressTop = Shader.PropertyToID("_SuppressTop");

        [SerializeField] private LighthouseMinigame minigame;
        [SerializeField] private SpriteRenderer lamp;
        [SerializeField] private SpriteRenderer outline;
        [SerializeField] private PlayerLighthouseInteraction player;
        [SerializeField] private BoxCollider2D interactionZone;
        [SerializeField] private Collider2D playerFeet;
        private MaterialPropertyBlock outlineProperties;
        private bool inRange;

        internal Collider2D InteractionZone => interactionZone;

        private void Start()
        {
            // Activates the minigame object and then closes it, so play starts with it present but
            // closed.
            if (minigame == null) return;

            minigame.gameObject.SetActive(true);
            minigame.Close();
        }

        public void Interact()
        {
            if (!inRange || minigame == null) return;

            // If something else has deactivated the minigame object, it is reactivated and opened
            // rather than toggled.
            if (!minigame.gameObject.activeSelf)
            {
                minigame.gameObject.SetActive(true);
                minigame.Open();
            }
            else
            {
                minigame.Toggle();
            }

            RefreshOutline();
        }

        private void LateUpdate()
        {
            // Any missing or disabled reference counts as out of range.
            var isInRange = player != null && player.isActiveAndEnabled
                && playerFeet != null && playerFeet.enabled
                && interactionZone != null && IsWithinZone();
            // Work happens only on a change: on leaving, the minigame closes before the flag flips
            // and the player is told.
            if (isInRange != inRange)
            {
                if (!isInRange) CloseMinigame();
                inRange = isInRange;
                if (player != null) player.SetNearbyLamp(this, inRange);
            }

            RefreshOutline();
        }

        private bool IsWithinZone()
        {
            // Moves the feet center into the zone's local space, which accounts for rotation and
            // scale. For example, with size (2,1) and offset zero, local (0.8,0.3) is inside and
            // (1.2,0) is not.
            var feetCenter = (Vector2)interactionZone.transform.InverseTransformPoint(playerFeet.bounds.center) - interactionZone.offset;
            var extents = interactionZone.size * 0.5f;
            return Mathf.Abs(feetCenter.x) <= extents.x && Mathf.Abs(feetCenter.y) <= extents.y;
        }

        private void CloseMinigame()
        {
            if (minigame != null && minigame.IsOpen) minigame.Close();
        }

        private void OnDisable()
        {
            if (inRange) CloseMinigame();
            inRange = false;
            // Reports out-of-range even if the lamp was not in range; the player clears its
            // reference only if it pointed at this lamp.
            if (player != null) player.SetNearbyLamp(this, false);
            RefreshOutline();
        }

        private void RefreshOutline()
        {
            if (outline == null) return;
            outline.enabled = inRange && minigame != null && !minigame.IsOpen;
            if (!outline.enabled || lamp == null || lamp.sprite == null) return;
            // The property block is rebuilt only when the lamp sprite changes.
            if (outlineProperties != null && outline.sprite == lamp.sprite) return;

            outline.sprite = lamp.sprite;
            var rect = lamp.sprite.textureRect;
            var texture = lamp.sprite.texture;
            outlineProperties ??= new MaterialPropertyBlock();
            // Normalises the sprite's texture rect: x from 64 to 128 on a 256-wide texture becomes
            // 0.25 to 0.5.
            outlineProperties.SetVector(SourceRect,
                new Vector4(rect.xMin / texture.width, rect.yMin / texture.height,
                               rect.xMax / texture.width, rect.yMax / texture.height));
            outlineProperties.SetFloat(SuppressTop, 1f);
            outline.SetPropertyBlock(outlineProperties);
        }
    }
}
