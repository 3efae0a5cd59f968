/*
 * Switches a Duat-realm enemy between its two looks and roles as the world connects to the Duat or
 * to the living realm. It sets the sprite material's IsDuat flag, the tint of a Shinning child
 * sprite, whether the damage area is enabled and whether the shadow is shown. Enemies whose realm
 * is not Duat are left unchanged.
 */
using UnityEngine;
using CrossingSouls.Player;
using CrossingSouls.Entity.Enemies;

namespace CrossingSouls.Entity
{
	public class EnemyRealm : EntityRealm 
	{
        #region Private atributes
        /// <summary>
        /// HTML colour strings that ColorUtility parses to tint the Shinning sprite in each realm.
        /// </summary>
        private const string livingShinning = "#74005464";
        private const string duatShinning = "#FFFFFF64";

        private EnemyManager _enemyManager;
        private SpriteRenderer _shinning;
        private Material _material;

        private EnemyManager EnemyManager
        {
            get
            {
                if (this._enemyManager == null)
                {
                    _enemyManager = GetComponent(typeof(EnemyManager)) as EnemyManager;
                }
                return this._enemyManager;
            }
        }

        /// <summary>
        /// Only looked up for Duat enemies that have a Shinning child under the sprite transform;
        /// otherwise it stays null, and a miss is retried on every access.
        /// </summary>
        private SpriteRenderer Shinning
        {
            get
            {
                if (this._shinning == null && realm == Realms.Duat && this.ObjectWorldPosition.SpriteTransform.Find("Shinning"))
                {
                    _shinning = this.ObjectWorldPosition.SpriteTransform.Find("Shinning").GetComponent(typeof(SpriteRenderer)) as SpriteRenderer;
                }
                return this._shinning;
			}
		}
        #endregion

        public Material Material
        {
            get
            {
                if (_material == null)
                {
                    // Renderer.material gives this renderer its own material instance, so setting
                    // IsDuat does not change other enemies that share the asset.
                    _material = this.ObjectWorldPosition.SpriteRenderer.material;
                }
                return _material;
            }
        }

		protected override void OnActiveCharacterChanged(CharacterManager newCharacter)
		{
			
		}

		protected override void OnDuatConnection()
		{
			if (realm == Realms.Duat)
			{
                Material.SetFloat("IsDuat", 1);
                if (Shinning != null)
                {
                    Color c = Shinning.color;
                    // The parsed colour overwrites c, replacing the value just read.
                    ColorUtility.TryParseHtmlString(duatShinning, out c);
                    Shinning.color = c;
                }
				this.EnemyManager.DamageArea.enabled = true;
				this.EnemyManager.ObjectWorldPosition.ShadowTransform.gameObject.SetActive(true);
			}
		}

		protected override void OnLivingConnection()
		{
			if (realm == Realms.Duat)
			{
                Material.SetFloat("IsDuat", 0);
                if (Shinning != null)
                {
                    Color c = Shinning.color;
                    ColorUtility.TryParseHtmlString(livingShinning, out c);
                    Shinning.color = c;
                }
                this.EnemyManager.DamageArea.enabled = false;
                this.EnemyManager.ObjectWorldPosition.ShadowTransform.gameObject.SetActive(false);
			}
		}
	}
}
