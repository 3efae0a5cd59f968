/*
 * Holds the actions for menu screens: the shared movement and Pause, plus Accept, Cancel and
 * DeleteSlot. As in the inventory profile, bindings are added only after this class's actions
 * exist. The input module's submit and cancel are then pointed at this profile's actions.
 */
using UnityEngine;
using InControl;

namespace CrossingSouls
{
	public class MenuInputProfile : InputProfile
	{
		public PlayerAction Accept;
		public PlayerAction Cancel;
		public PlayerAction DeleteSlot;

		public MenuInputProfile(InControlInputModule inputControlInputModule, string keyboardLayout) : base(inputControlInputModule, keyboardLayout)
		{
			Accept												= CreatePlayerAction("Accept");
			Cancel												= CreatePlayerAction("Cancel");
			DeleteSlot											= CreatePlayerAction("DeleteSlot");

			// These calls must follow the three creations above, because the overrides bind those
			// fields.
			ConfigureGamePad();
			ConfigureKeyBoard();
			
			// This overwrites any submit/cancel set by another profile built on the same module.
			_inputControlInputModule.SubmitAction				= Accept;
			_inputControlInputModule.CancelAction				= Cancel;
		}

		protected override void ConfigureKeyBoard()
		{
			base.ConfigureKeyBoard();
			Up.AddDefaultBinding(Key.UpArrow);
			Right.AddDefaultBinding(Key.RightArrow);
			Down.AddDefaultBinding(Key.DownArrow);
			Left.AddDefaultBinding(Key.LeftArrow);
			Accept.AddDefaultBinding(Key.Space);
			Accept.AddDefaultBinding(Key.Return);
			Cancel.AddDefaultBinding(Key.Escape);
			// Delete on the keyboard and Action4 on a gamepad both remove a save slot.
			DeleteSlot.AddDefaultBinding(Key.Delete);
		}

		protected override void ConfigureGamePad()
		{
			base.ConfigureGamePad();
			Up.AddDefaultBinding(InputControlType.DPadUp);
			Right.AddDefaultBinding(InputControlType.DPadRight);
			Down.AddDefaultBinding(InputControlType.DPadDown);
			Left.AddDefaultBinding(InputControlType.DPadLeft);
			// When the swap setting is on, Action2 accepts and Action1 cancels. It is read only at
			// construction.
			if(SettingsController.ShouldSwapAcceptAndCancelButtons())
			{
				Accept.AddDefaultBinding(InputControlType.Action2);
				Cancel.AddDefaultBinding(InputControlType.Action1);
			}
			else
			{
				Accept.AddDefaultBinding(InputControlType.Action1);
				Cancel.AddDefaultBinding(InputControlType.Action2);
			}
			DeleteSlot.AddDefaultBinding(InputControlType.Action4);
		}
	}
}
