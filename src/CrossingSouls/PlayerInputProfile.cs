/*
 * Holds the in-game action set: attack, item use, special move, interact, two player-switch
 * actions, aim, DUAT toggle, inventory, three D-pad slots and a right-stick axis. It reuses the
 * base movement and Pause. Unlike the menu profiles, it leaves the module's submit and cancel
 * alone. The constructor creates every action before calling the binding overrides, which depend
 * on those fields. On keyboard and mouse, the right stick is fed by LeftAlt plus a movement key
 * and by a second binding built from the middle mouse button and the same key.
 */
using UnityEngine;
using InControl;
using InControl.Area51;

namespace CrossingSouls
{
	public class PlayerInputProfile : InputProfile
	{
		public PlayerAction Attack;
		public PlayerAction UseItem;
		public PlayerAction SpecialMove;
		public PlayerAction Interact;

		public PlayerAction DuatPlayer;
        public PlayerAction LivingPlayer;

		public PlayerAction Aim;
		public PlayerAction ToggleDUAT;

		public PlayerAction Inventory;

		public PlayerAction DPadUp;
		public PlayerAction DPadRight;
		public PlayerAction DPadLeft;
		public PlayerTwoAxisAction DPadMove;

		public PlayerAction RightStickUp;
		public PlayerAction RightStickRight;
		public PlayerAction RightStickDown;
		public PlayerAction RightStickLeft;
		public PlayerTwoAxisAction RightStick;

		public PlayerInputProfile(InControlInputModule inputControlInputModule, string keyboardLayout) : base(inputControlInputModule, keyboardLayout)
		{
			Attack												= CreatePlayerAction("Attack");
			UseItem												= CreatePlayerAction("Use Item");
			SpecialMove											= CreatePlayerAction("Special Move");
			Interact											= CreatePlayerAction("Interact");

			DuatPlayer											= CreatePlayerAction("Next Player");
			LivingPlayer										= CreatePlayerAction("Previous Player");

			Aim													= CreatePlayerAction("Aim");
			ToggleDUAT											= CreatePlayerAction("Toggle DUAT");

			Inventory											= CreatePlayerAction("Inventory");

			DPadUp												= CreatePlayerAction("DPad Up");
			DPadRight											= CreatePlayerAction("DPad Right");
			DPadLeft											= CreatePlayerAction("DPad Left");
			// The down direction is created inline and kept in no field. Neither binding method
			// binds it, so DPadMove's Y comes only from DPadUp.
			DPadMove											= CreateTwoAxisPlayerAction(DPadLeft, DPadRight, CreatePlayerAction("Dpad Down"), DPadUp);

			RightStickUp										= CreatePlayerAction("Right Stick Up");
			RightStickRight										= CreatePlayerAction("Right Stick Right");
			RightStickDown										= CreatePlayerAction("Right Stick Down");
			RightStickLeft										= CreatePlayerAction("Right Stick Left");
			RightStick											= CreateTwoAxisPlayerAction(RightStickLeft, RightStickRight, RightStickDown, RightStickUp);

			// The overrides bind the fields assigned above, so they must run last.
			ConfigureGamePad();
			ConfigureKeyBoard();
		}
		
		protected override void ConfigureKeyBoard()
		{
			base.ConfigureKeyBoard();
			// In this profile Space is the special move. In the menu profiles Space is Accept.
			SpecialMove.AddDefaultBinding(Key.Space);
			Interact.AddDefaultBinding(Key.E);
			Attack.AddDefaultBinding(Mouse.LeftButton);
			// On QWERTY this is Q, the same key the inventory profile uses for PreviousTab.
			UseItem.AddDefaultBinding((_keyboardLayout == AZERTY ? Key.A : Key.Q));
			DuatPlayer.AddDefaultBinding(Key.LeftControl);
			LivingPlayer.AddDefaultBinding(Key.LeftShift);
			Aim.AddDefaultBinding(Mouse.RightButton);
			ToggleDUAT.AddDefaultBinding(Key.Tab);
			Inventory.AddDefaultBinding(Key.I);
			// The number-row keys 1, 2 and 3 stand in for the left, up and right D-pad slots.
			DPadLeft.AddDefaultBinding(Key.Key1);
			DPadUp.AddDefaultBinding(Key.Key2);
			DPadRight.AddDefaultBinding(Key.Key3);
			
			// LeftAlt with a movement key drives the right stick. The base plain-letter binding on
			// Up, Right, Down or Left still fires for the same letter.
			RightStickUp.AddDefaultBinding(new KeyCombo(Key.LeftAlt, (_keyboardLayout == AZERTY ? Key.Z : Key.W)));
			RightStickRight.AddDefaultBinding(new KeyCombo(Key.LeftAlt, Key.D));
			RightStickDown.AddDefaultBinding(new KeyCombo(Key.LeftAlt, Key.S));
			RightStickLeft.AddDefaultBinding(new KeyCombo(Key.LeftAlt, (_keyboardLayout == AZERTY ? Key.Q : Key.A)));
			
			// Each direction gets a second binding that lists the middle mouse button and that
			// direction's key, following the same AZERTY choice as above.
			ComboBindingSource rightStickUpBindingSourceAlt		= new ComboBindingSource();
			rightStickUpBindingSourceAlt.WhenIsPressed(Mouse.MiddleButton);
			rightStickUpBindingSourceAlt.WhenIsPressed((_keyboardLayout == AZERTY ? Key.Z : Key.W));
			RightStickUp.AddDefaultBinding(rightStickUpBindingSourceAlt);

			ComboBindingSource rightStickDownBindingSourceAlt	= new ComboBindingSource();
			rightStickDownBindingSourceAlt.WhenIsPressed(Mouse.MiddleButton);
			rightStickDownBindingSourceAlt.WhenIsPressed(Key.S);
			RightStickDown.AddDefaultBinding(rightStickDownBindingSourceAlt);
			
			ComboBindingSource rightStickRightBindingSourceAlt	= new ComboBindingSource();
			rightStickRightBindingSourceAlt.WhenIsPressed(Mouse.MiddleButton);
			rightStickRightBindingSourceAlt.WhenIsPressed(Key.D);
			RightStickRight.AddDefaultBinding(rightStickRightBindingSourceAlt);
			
			ComboBindingSource rightStickLeftBindingSourceAlt	= new ComboBindingSource();
			rightStickLeftBindingSourceAlt.WhenIsPressed(Mouse.MiddleButton);
			rightStickLeftBindingSourceAlt.WhenIsPressed((_keyboardLayout == AZERTY ? Key.Q : Key.A));
			RightStickLeft.AddDefaultBinding(rightStickLeftBindingSourceAlt);
		}

		protected override void ConfigureGamePad()
		{
			base.ConfigureGamePad();
			// The four face buttons go to special move, interact, attack and item use, in order
			// Action1 to Action4.
			SpecialMove.AddDefaultBinding(InputControlType.Action1);
			Interact.AddDefaultBinding(InputControlType.Action2);
			Attack.AddDefaultBinding(InputControlType.Action3);
			UseItem.AddDefaultBinding(InputControlType.Action4);
			DuatPlayer.AddDefaultBinding(InputControlType.RightBumper);
			LivingPlayer.AddDefaultBinding(InputControlType.LeftBumper);
			// The triggers handle aiming and the DUAT toggle. The bumpers switch player.
			Aim.AddDefaultBinding(InputControlType.LeftTrigger);
			ToggleDUAT.AddDefaultBinding(InputControlType.RightTrigger);
			Inventory.AddDefaultBinding(InputControlType.Select);
			Inventory.AddDefaultBinding(InputControlType.View);
			Inventory.AddDefaultBinding(InputControlType.Back);
			Inventory.AddDefaultBinding(InputControlType.TouchPadButton);
			DPadLeft.AddDefaultBinding(InputControlType.DPadLeft);
			DPadUp.AddDefaultBinding(InputControlType.DPadUp);
			DPadRight.AddDefaultBinding(InputControlType.DPadRight);
			RightStickUp.AddDefaultBinding(InputControlType.RightStickUp);
			RightStickRight.AddDefaultBinding(InputControlType.RightStickRight);
			RightStickDown.AddDefaultBinding(InputControlType.RightStickDown);
			RightStickLeft.AddDefaultBinding(InputControlType.RightStickLeft);
		}
	}
}
