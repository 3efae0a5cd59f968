/*
 * Shows an animated item popup with an icon, a localized name and description, and Accept and
 * Inventory buttons. Show sets the animator's Show flag and pushes the popup onto
 * GUIController.windows. LateUpdate sets _canInteract once the Show-tagged state has finished
 * without a transition, and Update then reads input only while the popup is the top window. Hide
 * clears the flag, pops the window, restores any cached game state, and invokes OnHide once before
 * dropping it.
 */
using CrossingSouls.GUI.Inventory;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

namespace CrossingSouls.GUI
{
	public class PopupNotification : MonoBehaviour, IWindows
	{
		public		Image									icon;
		public		Text									name;
		public		Text									description;
		
		public		Button									inventoryBtn;
		public		Button									acceptBtn;
		
		[Header("Audios")]
		public		AudioClip								onOpen;
		public		AudioClip 								onClose;
		public		AudioClip 								onSubmit;
		
		/// <summary>
		/// Receives true when closed through the inventory button. It is set to null after one
		/// call, so each showing needs a new subscriber.
		/// </summary>
		public		Action<bool>							OnHide;

		protected	Animator								_animator;		
		protected	AudioSource								_audioSource;
		/// <summary>
		/// Null after Hide. ShowInCutScene never sets it, so closing a cutscene popup leaves the
		/// game state unchanged.
		/// </summary>
		private		GameManager.States?						_cacheState;

		private		bool									_canInteract;
		

		private void Awake ()
		{
			_animator = GetComponent (typeof(Animator)) as Animator;
			
			_audioSource = GetComponent (typeof(AudioSource)) as AudioSource;

			
			// Adds the submit sound to the first entry of each button's EventTrigger, so each
			// button needs a trigger with at least one entry.
			EventTrigger trigger = inventoryBtn.GetComponent<EventTrigger> ();
			trigger.triggers[0].callback.AddListener (delegate {
				_audioSource.PlayOneShot (onSubmit);
			});
			
			EventTrigger trigger2 = acceptBtn.GetComponent<EventTrigger> ();
			trigger2.triggers[0].callback.AddListener (delegate {
				_audioSource.PlayOneShot (onSubmit);
			});
		}

		private void Update()
		{
			if (GUIController.windows.Count > 0 && GUIController.windows.Peek () != this)		return;
			
			// Input is ignored until the opening animation has finished, as measured in
			// LateUpdate.
			if ( _animator.GetBool("Show") && _canInteract)
			{
				// Item popups switch to IngameMenu in Show; cutscene popups rely on the game
				// already being in InGameCutscene.
				if (GameManager.State == GameManager.States.IngameMenu ||
                    GameManager.State == GameManager.States.InGameCutscene)
				{
					if (inventoryBtn.gameObject.activeSelf && GameManager.InputDeviceController.InventoryPauseInputProfile.Inventory.WasPressed)
					{
						_audioSource.PlayOneShot(onSubmit);
						// Hiding first pops this popup off the window stack before the inventory
						// opens.
						Hide (true);
						GUIController.InventaryController.Show();
					}
					
					if (acceptBtn.gameObject.activeSelf)
					{
						if (GameManager.InputDeviceController.InventoryPauseInputProfile.Accept.WasPressed || GameManager.InputDeviceController.MenuInputProfile.Accept.WasPressed)
						{
							_audioSource.PlayOneShot(onSubmit);
							Hide (false);
						}
					}
				}
			}
		}
		
		private void LateUpdate()
		{
			if (!_animator.GetBool("Show"))			return;
			
			// A normalizedTime of at least 1 means the Show-tagged state has played through once.
			_canInteract = (_animator.GetCurrentAnimatorStateInfo(0).IsTag("Show") && _animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f && !_animator.IsInTransition (0));
		}
		
		public void Show(Item item)
		{
			if (item == null)			return;
			
			_cacheState = GameManager.State;
			
			Show(item.normalIcon,  item.nameCode,  item.descriptionPopUpCode, true, true);
			
			if (_cacheState != GameManager.States.IngameMenu)			GameManager.ChangeState(GameManager.States.IngameMenu);
		}
		
		public void ShowInCutScene(Item item)
		{
			Show(item.normalIcon, item.nameCode, item.descriptionPopUpCode, true, false);
		}
		
		public void Hide(bool goToInventory)
		{
			if (!gameObject.activeSelf)		return;
			
			_animator.SetBool("Show", false);
			_audioSource.PlayOneShot(onClose);
			
			GUIController.windows.Pop();
			
			if (_cacheState != null)		GameManager.ChangeState((GameManager.States)_cacheState);
			_cacheState = null;
			if (OnHide != null)
            {
				OnHide(goToInventory);
                OnHide = null;
			}
		}

        /// <summary>
        /// The buttons are updated even when the popup is already showing. The early return then
        /// skips content and the window push, so a second call never pushes twice.
        /// </summary>
        private void Show(Sprite icon, string title, string description, bool showAccept, bool showInventory)
        {          
			acceptBtn.gameObject.SetActive (showAccept);
			inventoryBtn.gameObject.SetActive (showInventory);
			
			if (_animator.GetBool("Show"))			return;
			
			this.icon.sprite = icon;
			// Resizes the image to the new sprite's pixel dimensions.
			this.icon.SetNativeSize ();

			
			this.name.font = i18n.GetFont(i18n.LanguageFontEnum.Pixel);
			this.name.text = i18n.GetLocalizedText(i18n.LocalizedDatabaseEnum.Inventory, title);

			this.description.font = i18n.GetFont(i18n.LanguageFontEnum.Pixel);
			this.description.text = i18n.GetLocalizedText(i18n.LocalizedDatabaseEnum.Inventory, description);
			
			_animator.SetBool("Show", true);
			_audioSource.PlayOneShot(onOpen);
			
			GUIController.windows.Push(this);
		}
	}
}
