/*
 * Computes the enemy's facing: toward its Target when one is set, otherwise along its current
 * velocity, otherwise the last direction it had.
 */
using UnityEngine;

namespace CrossingSouls.Entity.Enemies
{
    public class EnemyController : EntityController
    {
        //=================================================================================
        //=================================================================================
        public Transform Target { get; set; }

        public override Vector2 ViewDirection
        {
            get
            {
                if (Target != null)
                {
                    // The direction is measured from the shadow transform rather than this
                    // transform, and normalized, so only the heading counts and not the distance.
                    Vector2 newDirection = (Vector2)(Target.position - ObjectWorldPosition.ShadowTransform.position).normalized;

                    if (_viewDirection != newDirection)
                    {
                        _viewDirection = newDirection;
                    }

                    return _viewDirection;
                }

                // With no target and zero velocity the cached direction is kept, so a stopped
                // enemy keeps facing where it last moved. A value assigned through the setter only
                // lasts until the next get that has a target or a nonzero velocity.
                if (Velocity != Vector2.zero)
                {
                    _viewDirection = Velocity.normalized;
                }

                return _viewDirection;
            }
            set
            {
                _viewDirection = value;
            }
        }

        //=================================================================================
        protected override void Awake()
        {
            base.Awake();
        }

        //=================================================================================
        protected override void Update()
        {
            base.Update();
        }
    }

}//=====================================================================================
