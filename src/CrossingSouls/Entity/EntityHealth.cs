/*
 * Empty base health component. Its virtual Unity message methods let subclasses override them and
 * chain with base calls, and it holds no state of its own.
 */
using UnityEngine;
using CrossingSouls.Player;
using UnityToolbag;
using CrossingSouls.HUD;

namespace CrossingSouls.Entity
{
    public class EntityHealth : CacheBehaviour
    {
        #region Virtual Methods
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void Update() { }
        protected virtual void FixedUpdate() { }
        protected virtual void LateUpdate() { }
        protected virtual void OnDisable() { }
        #endregion
    }
}
