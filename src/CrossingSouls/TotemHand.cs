/*
 * Restores a saved interactive object. It reads the stored animator state hash and jumps to the
 * end of that state, then reads the used flag. If the object was used and useSprite is set, it
 * swaps the Sprite child's image for sprite.
 */
using UnityEngine;
using CrossingSouls;
using VoxelBusters.RuntimeSerialization;

namespace CrossingSouls
{
    [RuntimeSerializable(false, false)]
    public class TotemHand : InteractiveObjectEvent
    {
        public override object ReadSerializationData(RuntimeSerializationInfo _info)
        {
            _currentAnimatorStateHash = _info.GetValue<int>("_currentAnimatorStateHash");

            if (_animator != null)
            {
                _animator.Play(_currentAnimatorStateHash, -1, 1);
            }

            _isUsed = _info.GetValue<bool>("_isUsed");

            if (_isUsed && useSprite)
            {
                transform.Find("Sprite").GetComponent<SpriteRenderer>().sprite = sprite;
            }

            return this;
        }
    }
}
