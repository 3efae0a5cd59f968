/*
 * Sets the object's 2D rigidbody velocity along its local right axis at the configured speed each
 * time it is enabled.
 */
using CrossingSouls.Combat;
using UnityEngine;
using UnityToolbag;

namespace CrossingSouls.Arcade
{
    public class Mover : CacheBehaviour
    {
        [SerializeField]
        private float speed;

        private void OnEnable() {
            rigidbody2D.velocity = transform.right * speed;  
        }

        private void Update(){
         }
    }
}
