using UnityEngine;
using VoxelBusters.RuntimeSerialization;
using CrossingSouls.HUD;
using CrossingSouls.Player;
using CrossingSouls.SaveSystem;
using CrossingSouls.HUD.Notifications;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace CrossingSouls.HazardsV2
{
	[RuntimeSerializable]
	public class SwitcherWall : Activator, IRuntimeSerializable, IInteractuable
	{
		#region Variables
		[Header("Actions")]
		public ActionText actionAtOn = ActionText.TurnOn;
		public ActionText actionAtOff = ActionText.TurnOff;

		protected bool _wasInteracted;
		protected Animator _animator;
		protected ObjectWorldPosition _objectWorldPosition;
		protected Collider2D _interactiveArea;
		bool _isInside;

		[SerializeField]
		[UniqueIdentifier]
		string _uniqueID;
		#endregion

		#region Unity API
		void Awake()
		{
			SerializedManager.Add(UniqueID, this);

			_animator = GetComponent(typeof(Animator)) as Animator;
			_objectWorldPosition = GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
			_interactiveArea = transform.FindChild("InteractiveArea").GetComponent(typeof(Collider2D)) as Collider2D;
		}
		protected override void OnEnable()
		{
			base.OnEnable();

			_objectWorldPosition.OnTriggerDisable2D -= OnTriggerDisable2D;
			_objectWorldPosition.OnTriggerDisable2D += OnTriggerDisable2D;
		}
		void OnDisable()
		{
			_objectWorldPosition.OnTriggerDisable2D -= OnTriggerDisable2D;

			if (canInteract && !GameManager.ApplicationIsQuitting)
			{
				HUDController.ActionNotification.HideNotification(this);
			}
		}
		void Update()
		{
			if (canInteract && _isInside)
			{
				if (GameManager.InputDeviceController.PlayerInputProfile.Interact.WasPressed)
				{
					_wasInteracted = true;

					if (isActive)
					{
						DisableActivables();
					}
					else
					{
						ActiveActivables();
					}

					HUDController.ActionNotification.HideNotification(this);
				}
			}
		}
		public void OnTriggerEnter2D(Collider2D other)
		{
			if (GameManager.State == GameManager.States.Playing)
			{
				if (!_wasInteracted || !cinematicActivable.onlyOnce)
				{
					if (Utils.CompareTagAndLayer(other, "Player", "InteractiveArea"))
					{
						if (PlayerManager.Instance.ActiveCharacter.Parent.InteractiveArea == other)
						{
							if (PlayerManager.Instance.ActiveCharacter.Parent.Realm == Realms.Living)
							{
								_isInside = true;
								HUDController.ActionNotification.ShowNotification(this, InputImageController.InputImageType.Interact, isActive ? actionAtOff : actionAtOn);
							}
						}
					}
				}
			}
		}
		public void OnTriggerStay2D(Collider2D other)
		{
			if (!canInteract)
			{
				if (Utils.CompareTagAndLayer(other, "Player", "InteractiveArea"))
				{
					OnTriggerEnter2D(other);
				}
			}
		}
		public void OnTriggerExit2D(Collider2D other)
		{
			if (GameManager.State == GameManager.States.Playing)
			{
				if (Utils.CompareTagAndLayer(other, "Player", "InteractiveArea"))
				{
					if (PlayerManager.Instance.ActiveCharacter.Parent.InteractiveArea == other)
					{
						if (PlayerManager.Instance.ActiveCharacter.Parent.Realm == Realms.Living)
						{
							_isInside = false;
							HUDController.ActionNotification.HideNotification(this);
						}
					}
				}
			}
		}
		void OnTriggerDisable2D(Collider2D other)
		{
			if (canInteract)
			{
				if (other == _interactiveArea)
				{
					_isInside = false;
					HUDController.ActionNotification.HideNotification(this);
				}
			}
		}
		#endregion

		#region IInteractuable Impl
		public int priority { get; private set; }
		public bool canInteract { get; set; }
		#endregion

		#region Activable Impl
		public override void ActiveActivables()
		{
			_animator.SetTrigger("On");
			isActive = true;

			if (checkActivators)
			{
				LaunchCinematics();
			}

			base.ActiveActivables();
		}
		public override void DisableActivables()
		{
			_animator.SetTrigger("Off");
			isActive = false;

			if (!checkActivators)
			{
				cinematicActivable.activableObjects.ForEach(
					x => x.activables.ForEach(
					y =>
					{
						if (y != null)
						{
							y.Disable();
						}
					}));
			}

			base.DisableActivables();
		}
		#endregion

		#region IRuntimeSerializable Impl
		public string UniqueID { get { return _uniqueID; } }
		public void WriteSerializationData(RuntimeSerializationInfo _info)
		{
			_info.AddValue<bool>("_isActive", isActive);
			_info.AddValue<bool>("IsCinemactiLaunched", cinematicActivable.IsCinemactiLaunched);
			_info.AddValue<bool>("_wasInteracted", _wasInteracted);
		}
		public object ReadSerializationData(RuntimeSerializationInfo _info)
		{
			isActive = _info.GetValue<bool>("_isActive");
			_wasInteracted = _info.GetValue<bool>("_wasInteracted");
			cinematicActivable.IsCinemactiLaunched = _info.GetValue<bool>("IsCinemactiLaunched");

			if (checkActivators)
			{
				cinematicActivable.activableObjects.ForEach(
					x => x.activables.ForEach(
					y =>
					{
						if (y != null)
						{
							y.Restore();
						}
					}));
			}

			_animator.Play(isActive ? "On" : "Off", 0, 1f);
			return this;
		}
		#endregion
	}
}
