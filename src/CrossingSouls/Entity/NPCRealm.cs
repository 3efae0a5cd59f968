/*
 * Controls whether an NPC can be interacted with, and whether a Duat NPC is drawn, as the world
 * switches realm, the active character changes or the player's shadow level changes. Each of these
 * events recomputes interactivity through ToggleInteractive, which enables or disables the
 * InteractiveArea child.
 */
using UnityEngine;

using CrossingSouls.Player;
using CrossingSouls.Entity.Core;

namespace CrossingSouls.Entity
{
    public class NPCRealm : EntityRealm 
	{
		public GameObject Interactive
        {
            get
            {
                if (this._interactive == null)
                {
                    // Child named InteractiveArea, looked up once and then cached.
                    _interactive = transform.Find("InteractiveArea").gameObject;
                }

                return this._interactive;
            }
        }
        
        private GameObject _interactive;

        #region Events

        public override void OnEnable()
        {
            base.OnEnable();
            // Removing the handler first keeps a re-enabled NPC from subscribing twice.
            RealmPlayer.OnPlayerShadowLevelChanged -= OnPlayerShadowLevelChanged;
            RealmPlayer.OnPlayerShadowLevelChanged += OnPlayerShadowLevelChanged;
        }

        public override void OnDisable()
        {
            base.OnDisable();
            RealmPlayer.OnPlayerShadowLevelChanged -= OnPlayerShadowLevelChanged;
        }

        protected override void OnDuatConnection()
        {
            if (realm == Realms.Duat)
            {
                this.ObjectWorldPosition.SpriteRenderer.enabled = true;
            }
            // The connection handlers pass the realm being entered; the other events pass the
            // realm manager's active realm.
            ToggleInteractive(Realms.Duat);
        }

        protected override void OnLivingConnection()
        {
            if (realm == Realms.Duat)
            {
                this.ObjectWorldPosition.SpriteRenderer.enabled = false;
            }
            ToggleInteractive(Realms.Living);
        }

        protected override void OnActiveCharacterChanged(CharacterManager newCharacter)
        {
            ToggleInteractive(GameManager.RealmManager.ActiveRealm);
        }

        protected virtual void OnPlayerShadowLevelChanged(int newShadowLevel)
        {
            ToggleInteractive(GameManager.RealmManager.ActiveRealm);
        }
        #endregion

        /// <summary>
        /// The NPC is interactive only on the active character's shadow level. There, a living NPC
        /// needs a living character, and a Duat NPC needs a Duat character or a living one while
        /// the world is in the Duat. Example: a Duat NPC with a living character in a living world
        /// is switched off.
        /// </summary>
        protected void ToggleInteractive(Realms currentRealm)
        {
            var currentShadowLevel = PlayerManager.Instance.ActiveCharacter.Parent.PlayerWorldPosition.ShadowLevel;
            var characterRealm = PlayerManager.ActiveCharacterRealm();

            if (currentShadowLevel == this.ObjectWorldPosition.ShadowLevel)
            {
                if (realm == Realms.Living && characterRealm == Realms.Living)
                {
                    this.Interactive.SetActive(true);
                }
                else if (realm == Realms.Duat && (characterRealm == Realms.Duat || (currentRealm == Realms.Duat && characterRealm == Realms.Living)))
                {
                    this.Interactive.SetActive(true);
                }
                else
                {
                    this.Interactive.SetActive(false);
                }
            } 
            else
            {
                this.Interactive.SetActive(false);
            }
        }
	}
}
