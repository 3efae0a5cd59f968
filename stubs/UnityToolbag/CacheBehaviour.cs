// Stand-in for the UnityToolbag add-on: a MonoBehaviour that caches the components it is asked for.
using UnityEngine;

namespace UnityToolbag
{
    public abstract class CacheBehaviour : MonoBehaviour
    {
        private Animator _animator;
        private Rigidbody2D _rigidbody2D;

        // The object's Animator, fetched on first use.
        public Animator animator
        {
            get
            {
                if (_animator == null)
                    _animator = GetComponent<Animator>();
                return _animator;
            }
        }

        // The object's Rigidbody2D, fetched on first use.
        public Rigidbody2D rigidbody2D
        {
            get
            {
                if (_rigidbody2D == null)
                    _rigidbody2D = GetComponent<Rigidbody2D>();
                return _rigidbody2D;
            }
        }
    }
}
