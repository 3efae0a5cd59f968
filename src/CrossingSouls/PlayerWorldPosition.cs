/*
 * Gives the player's world-position component its sprite. The Transform named "Sprite" is searched
 * among its descendants with FindDeepChild on first use and then cached. The SpriteRenderer is
 * read from that Transform and cached as well. UpdateSpriteTransform swaps in another sprite
 * object and refreshes both caches at once, so the two caches always refer to the same object.
 */
using UnityEngine;

namespace CrossingSouls
{
    public class PlayerWorldPosition : ObjectWorldPosition
    {
        public override Transform SpriteTransform
        {
            get
            {
                if (_spriteTransform == null)
                {
                    // A failed search leaves the cache null, so the lookup repeats on every access
                    // until a child named "Sprite" exists.
                    _spriteTransform = transform.FindDeepChild("Sprite");
                }
                return _spriteTransform;
            }
        }

        public override SpriteRenderer SpriteRenderer
        {
            get
            {
                if (_spriteRenderer == null)
                {
                    _spriteRenderer = SpriteTransform.GetComponent(typeof(SpriteRenderer)) as SpriteRenderer;
                }

                return _spriteRenderer;
            }
        }

        public void UpdateSpriteTransform(Transform newTransform)
        {
            _spriteTransform = newTransform;
            _spriteRenderer = _spriteTransform.GetComponent(typeof(SpriteRenderer)) as SpriteRenderer;
        }
    }
}
