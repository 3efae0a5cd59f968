/*
 * Holds the actions for the inventory and pause screens. The base constructor runs first and
 * creates the shared direction and Pause actions. This constructor then adds the accept, cancel,
 * tab, inventory and right-stick actions and calls the binding overrides. Last, it points the
 * shared input module's submit and cancel at this profile, replacing whatever another profile set
 * there before. Keyboard movement works on both the letter keys and the arrows. The gamepad
 * accept/cancel buttons follow the swap setting as it reads at construction.
 */
using UnityEngine;
using InControl;

namespace CrossingSouls
{
	public class InventoryPauseInputProfile : InputProfile
	{
		public PlayerAction Accept;
		public PlayerAction Cancel;
		public PlayerAction Inventory;
		public PlayerAction NextTab;
		public PlayerAction PreviousTab;

		public PlayerAction RightStickUp;
		public PlayerAction RightStickRight;
		public PlayerAction RightStickDown;
		public PlayerAction RightStickLeft;
		public PlayerTwoAxisAction RightStick;

		public InventoryPauseInputProfile(InControlInputModule inputControlInputModule, string keyboardLayout) : base(inputControlInputModule, keyboardLayout)
		{
			// These names are the action names inside the set. Across profiles they differ
			// ("Accept Inventory" here, "Accept" in the menu).
			Accept												= CreatePlayerAction("Accept Inventory");
			Cancel												= CreatePlayerAction("Cancel Inventory");
			Inventory											= CreatePlayerAction("Menu Inventory");
			NextTab												= CreatePlayerAction("Next Tab");
			PreviousTab											= CreatePlayerAction("Previous Tab");
			
			RightStickUp										= CreatePlayerAction("Right Stick Up");
			RightStickRight										= CreatePlayerAction("Right Stick Right");
			RightStickDown										= CreatePlayerAction("Right Stick Down");
			RightStickLeft										= CreatePlayerAction("Right Stick Left");
			RightStick											= CreateTwoAxisPlayerAction(RightStickLeft, RightStickRight, RightStickDown, RightStickUp);
			
			// The overrides bind fields declared in this class, so they must run only after all
			// the assignments above. Run from the base constructor, they would find those fields
			// still null.
			ConfigureGamePad();
			ConfigureKeyBoard();
			
			// The module is shared. Whichever profile is built last owns submit and cancel.
			_inputControlInputModule.SubmitAction				= Accept;
			_inputControlInputModule.CancelAction				= Cancel;
		}

		protected override void ConfigureKeyBoard()
		{
			// The base call comes first so the letter keys stay bound; the arrow keys are then
			// added alongside them.
			base.ConfigureKeyBoard();
			Up.AddDefaultBinding(Key.UpArrow);
			Right.AddDefaultBinding(Key.RightArrow);
			Down.AddDefaultBinding(Key.DownArrow);
			Left.AddDefaultBinding(Key.LeftArrow);
			NextTab.AddDefaultBinding(Key.E);
			// A on AZERTY sits where Q does on QWERTY, so PreviousTab stays on the same physical
			// key.
			PreviousTab.AddDefaultBinding((_keyboardLayout == AZERTY ? Key.A : Key.Q));
			Inventory.AddDefaultBinding(Key.I);
			Accept.AddDefaultBinding(Key.Space);
			Accept.AddDefaultBinding(Key.Return);
			// Escape is also bound to Pause by the base class, so one press drives both actions.
			Cancel.AddDefaultBinding(Key.Escape);
		}

		protected override void ConfigureGamePad()
		{
			base.ConfigureGamePad();
			Up.AddDefaultBinding(InputControlType.DPadUp);
			Right.AddDefaultBinding(InputControlType.DPadRight);
			Down.AddDefaultBinding(InputControlType.DPadDown);
			Left.AddDefaultBinding(InputControlType.DPadLeft);
			// The setting is read once, here. A later change to it doesn't reach these default
			// bindings until a new profile is built.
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
			// Any of these four control types opens the inventory.
			Inventory.AddDefaultBinding(InputControlType.Select);
			Inventory.AddDefaultBinding(InputControlType.View);
			Inventory.AddDefaultBinding(InputControlType.Back);
			Inventory.AddDefaultBinding(InputControlType.TouchPadButton);
			NextTab.AddDefaultBinding(InputControlType.RightBumper);
			PreviousTab.AddDefaultBinding(InputControlType.LeftBumper);
			RightStickUp.AddDefaultBinding(InputControlType.RightStickUp);
			RightStickRight.AddDefaultBinding(InputControlType.RightStickRight);
			RightStickDown.AddDefaultBinding(InputControlType.RightStickDown);
			RightStickLeft.AddDefaultBinding(InputControlType.RightStickLeft);
		}
	}
}
