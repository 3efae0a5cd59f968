/*
 * Extends the entity controller with a plain settable velocity and with cached lookups of the
 * Usable in the NPC's children and the NPCAnimation on the same object.
 */
using UnityEngine;
using CrossingSouls.Entity.Core;
using PixelCrushers.DialogueSystem;

namespace CrossingSouls.Entity
{
    public class NPCController : EntityController 
	{
		#region Public attributes
        public override Vector2 Velocity
        {
            get
            {
                // Velocity is stored exactly as given, with no clamping or side effects;
                // NPCAnimation reads it to decide walking.
                return this._velocity;
            }
            set
            {
                this._velocity = value;
            }
        }

        public Usable Usable
        {
            get
            {
                // A missing component is looked up again on every access until it is found.
                if (this._usable == null)
                {
                    _usable = GetComponentInChildren(typeof(Usable)) as Usable;
                }
                return this._usable;
            }
        }

        public NPCAnimation NpcAnimation
        {
            get
            {
                if (this._npcAnimation == null)
                {
                    _npcAnimation = GetComponent(typeof(NPCAnimation)) as NPCAnimation;
                }
                return this._npcAnimation;
            }
        }
		#endregion

        #region Private attributes
        private Usable _usable;
        private NPCAnimation _npcAnimation;
        #endregion
    }
}
