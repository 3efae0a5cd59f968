/*
 * Places a 2D object in a stack of height levels 0.64 units apart. ShadowLevel is its ground level
 * and CurrentLevel is the level its sprite has risen to. It writes the transform's z from the
 * shadow's y for depth ordering: once on the first LateUpdate for static objects, every LateUpdate
 * otherwise, and also on enable and Start. When disableColliderOnLevelChange is set, it listens
 * for the player's shadow-level and active-character events. It then turns its cached colliders'
 * GameObjects on only while the active player stands on its own ShadowLevel, raising an event for
 * each collider it toggles. It relies on child objects named "Shadow" and "Sprite".
 */
using System.Collections.Generic;
using CrossingSouls.Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityToolbag;

namespace CrossingSouls
{
	/// <summary>
	/// The lifecycle methods also run in the editor. That is why the ShadowLevel setter checks
	/// Application.isPlaying before it reads the active player.
	/// </summary>
	[ExecuteInEditMode]
	public class ObjectWorldPosition : CacheBehaviour
	{
		public delegate	void			LevelStatusDelegate(int newLevel);
		public delegate void			OnTrigger2DEvent(Collider2D collider);
		public	event OnTrigger2DEvent	OnTriggerDisable2D;
		public	event OnTrigger2DEvent	OnTriggerEnable2D;

		public bool						staticPosition						= true;
		public bool						disableColliderOnLevelChange		= true;
		/// <summary>
		/// Static objects use this to write their depth just once, on their first LateUpdate.
		/// </summary>
		protected bool					firstUpdate;

		/// <summary>
		/// Set once the collider list has been filled, either in Start or on the first level event.
		/// </summary>
		protected bool					cachedColliders;
		protected List<Collider2D>		_colliders2D						= new List<Collider2D>();

		[SerializeField] protected int	_currentLevel;
		[SerializeField] protected int	_shadowLevel;
		/// <summary>
		/// Negative infinity means "not read yet". The getter then takes the size from the shadow's
		/// local y.
		/// </summary>
		protected float					_entitySize							= float.NegativeInfinity;
		/// <summary>
		/// Stays null until first read. After that the cached offset never changes.
		/// </summary>
		private Vector2?				_boundsOffset						= null;

		protected Transform				_shadowTransform;
		protected SpriteRenderer		_shadowRenderer;
		protected Transform				_spriteTransform;
		protected SpriteRenderer		_spriteRenderer;

		public event LevelStatusDelegate OnObjectCurrentLevelChanged;

		public event LevelStatusDelegate OnObjectShadowLevelChanged;

		public virtual int CurrentLevel
		{
			get
			{
				return this._currentLevel;
			}
			set
			{
				// The level is clamped to no lower than ShadowLevel. The event fires on every set,
				// even when the value is unchanged.
				if (value < ShadowLevel)
				{
					 value = ShadowLevel;
				}
				this._currentLevel = value;
				if (this.OnObjectCurrentLevelChanged != null)
				{
					this.OnObjectCurrentLevelChanged(value);
				}
			}
		}

		public virtual int ShadowLevel
		{
			get
			{
				return this._shadowLevel;
			}
			set
			{
				if (value < 0)
				{
					value = 0;
				}
				this._shadowLevel = value;
				// A moving object that changes ground level checks its colliders against the
				// active player's shadow level at once.
				if (!staticPosition && Application.isPlaying)
				{
					OnPlayerShadowLevelChange(PlayerManager.Instance.ActiveCharacter.Parent.PlayerWorldPosition.ShadowLevel);
				}
				if (this.OnObjectShadowLevelChanged != null)
				{
					this.OnObjectShadowLevelChanged(value);
				}
			}
		}

		public virtual int Altitude
		{
			get
			{
				// Height above the ground tier in levels. For example, CurrentLevel 3 and
				// ShadowLevel 1 give 2.
				return CurrentLevel - ShadowLevel;
			}
		}

		public virtual float EntitySize
		{
			get
			{
				if (this._entitySize < 0f)
				{
					this._entitySize = Mathf.Abs(ShadowTransform.localPosition.y);
				}
				return this._entitySize;
			}
			set
			{
				this._entitySize = Mathf.Abs(value);
				// The shadow is placed this distance straight below the object's pivot.
				ShadowTransform.localPosition = Vector3.down * this._entitySize;
			}
		}

		public virtual Vector2 BoundsOffset
		{
			get
			{
				// The offset from the shadow sprite's bounds centre to its transform is computed
				// once. If there is no renderer and nothing is cached, Value throws
				// InvalidOperationException.
				if (!this._boundsOffset.HasValue && ShadowRenderer != null)
				{
					this._boundsOffset = new Vector2?(ShadowTransform.position - ShadowRenderer.bounds.center);
				}
				return this._boundsOffset.Value;
			}
		}

		public virtual Transform ShadowTransform
		{
			get
			{
				if (this._shadowTransform == null)
				{
					// transform.Find looks only at direct children by name and returns null when
					// there is none.
					this._shadowTransform = transform.Find("Shadow");
				}
				return this._shadowTransform;
			}
		}

		public virtual SpriteRenderer ShadowRenderer
		{
			get
			{
				if (this._shadowRenderer == null)
				{
					this._shadowRenderer = (ShadowTransform.GetComponent(typeof(SpriteRenderer)) as SpriteRenderer);
				}
				return this._shadowRenderer;
			}
		}

		public virtual Transform SpriteTransform
		{
			get
			{
				if (this._spriteTransform == null)
				{
					this._spriteTransform = transform.Find("Sprite");
				}
				return this._spriteTransform;
			}
		}

		public Vector2 CurrentPosition
		{
			get
			{
				return ShadowTransform.position;
			}
		}

		public virtual float SpriteHeight
		{
			get
			{
				return this.SpriteTransform.localPosition.y;
			}
			set
			{
				this.SpriteTransform.localPosition = Vector3.up * value;
				// The level comes from the sprite height. For example, height 1.4 gives 1.4/0.64 =
				// 2.1875, which the int cast cuts to 2; plus ShadowLevel 1 that makes level 3. The
				// cast truncates toward zero, so a negative height above -0.64 adds nothing.
				int num = (int)(this.SpriteTransform.localPosition.y / 0.64f) + this.ShadowLevel;
				// Assigning only on change keeps the level-changed event from firing on every
				// height update.
				if (num != this.CurrentLevel)
				{
					this.CurrentLevel = num;
				}
			}
		}

		public virtual SpriteRenderer SpriteRenderer
		{
			get
			{
				if (this._spriteRenderer == null)
				{
					this._spriteRenderer = (this.SpriteTransform.GetComponent(typeof(SpriteRenderer)) as SpriteRenderer);
				}
				return this._spriteRenderer;
			}
		}

		protected virtual void OnEnable()
		{
			if (this.disableColliderOnLevelChange)
			{
				// Removing first ensures this instance is subscribed at most once.
				RealmPlayer.OnPlayerShadowLevelChanged -= this.OnPlayerShadowLevelChange;
				RealmPlayer.OnPlayerShadowLevelChanged += this.OnPlayerShadowLevelChange;
				PlayerManager.OnActiveCharacterChanged -= this.OnActiveCharacterChange;
				PlayerManager.OnActiveCharacterChanged += this.OnActiveCharacterChange;
			}
			transform.position = Depth();
			// Every cached collider object is turned back on, whatever the player's level. The
			// next level event corrects it.
			if(this.cachedColliders && this.disableColliderOnLevelChange)
			{
				ToggleColliders(true);
			}
		}

		protected virtual void Awake()
		{
			if (this.CurrentLevel < this.ShadowLevel)
			{
				this.CurrentLevel = this.ShadowLevel;
			}
			// The size is read eagerly here. The EntitySize getter would also read it lazily.
			if (ShadowTransform != null) this._entitySize = Mathf.Abs(ShadowTransform.localPosition.y);
			if (ShadowTransform == null)
			{
				Debug.LogErrorFormat("ObjectWorldPosition Error: No se encontro un GameObject \"Shadow\" en {0} de la escena {1}", gameObject.name, SceneManager.GetActiveScene().name);
			}
		}

		protected virtual void Start()
		{
			if (!this.cachedColliders && this.disableColliderOnLevelChange)
			{
				this._colliders2D.Clear();
				// Colliders are gathered only once. Anything added to the hierarchy later is not
				// tracked.
				this._colliders2D.AddRange(transform.GetAllComponentsInHierarchy<Collider2D>());
				this.cachedColliders = true;
			}
			transform.position = Depth();
			// If the level says the object is raised but the sprite sits at 0, the sprite is
			// lifted to match. For example, level 2 over shadow 0 gives 2 × 0.64 = 1.28, and the
			// setter maps that back to level 2.
			if (CurrentLevel > ShadowLevel && SpriteHeight == 0f) SpriteHeight = Altitude * 0.64f;
		}

		protected virtual void LateUpdate()
		{
			if (!firstUpdate && staticPosition)
			{
				firstUpdate = true;
				transform.position = Depth();
			}
			if(!staticPosition)
			{
				transform.position = Depth();
			}
		}

		protected virtual Vector3 Depth()
		{
			float z;
			// Only z changes. For example, shadow y 5 at ShadowLevel 1 gives (5 − 0.64)/10000 =
			// 0.000436. A lower shadow y or a higher ground tier both give a smaller z.
			z = ((ShadowTransform.position.y - (ShadowLevel * 0.64f)) / 10000f);
			return new Vector3(transform.position.x, transform.position.y, z);
		}

		protected virtual void OnDisable()
		{
			if (this.disableColliderOnLevelChange)
			{
				RealmPlayer.OnPlayerShadowLevelChanged -= this.OnPlayerShadowLevelChange;
				PlayerManager.OnActiveCharacterChanged -= this.OnActiveCharacterChange;
			}
			// The collider objects are not deactivated while the application is quitting.
			if (!GameManager.ApplicationIsQuitting && this.cachedColliders && this.disableColliderOnLevelChange)
			{
				ToggleColliders(false);
			}
		}

		protected virtual void OnActiveCharacterChange(CharacterManager newActiveCharacter)
		{
			OnPlayerShadowLevelChange(newActiveCharacter.Parent.PlayerWorldPosition.ShadowLevel);
		}

		protected virtual void OnPlayerShadowLevelChange(int playerLevel)
		{
			if(disableColliderOnLevelChange)
			{
				// A cached but empty list means there is nothing to toggle.
				if(this.cachedColliders && this._colliders2D.Count == 0)
				{
					return;
				}
				if(!this.cachedColliders)
				{
					this._colliders2D.Clear();
					this._colliders2D.AddRange(transform.GetAllComponentsInHierarchy<Collider2D>());
					cachedColliders = true;
				}
				// The colliders stay active only when the player's ground level equals this
				// object's ShadowLevel.
				if(ShadowLevel != playerLevel)
				{
					ToggleColliders(false);
				}else
				{
					ToggleColliders(true);
				}
			}
		}

		protected virtual void ToggleColliders(bool value)
		{
			if(this._colliders2D.Count == 0)
			{
				return;
			}
			for(int i = 0; i < this._colliders2D.Count; i++)
			{
				if(this._colliders2D[i] != null)
				{
					// This switches the whole GameObject that carries the collider, not just the
					// collider component.
					this._colliders2D[i].gameObject.SetActive(value);
					if(value && this.OnTriggerEnable2D != null)
					{
						this.OnTriggerEnable2D(this._colliders2D[i]);
					}
					if(!value && this.OnTriggerDisable2D != null)
					{
						this.OnTriggerDisable2D(this._colliders2D[i]);
					}
				}else
				{
					// Destroyed colliders are pruned. Stepping i back keeps the element that
					// shifted into slot i from being skipped.
					this._colliders2D.RemoveAt(i);
					i--;
				}
			}
		}
	}
}
