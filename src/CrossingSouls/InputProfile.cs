/*
 * Holds the input actions shared by every screen, built on InControl. The constructor creates four
 * direction actions, joins them into the LeftStick axis, and hands that axis to the input module
 * as its move action. It also creates Pause. No default binding is added here. Subclasses create
 * their own actions first and then call the two virtual Configure methods. The layout string picks
 * Z/Q for "AZERTY" and W/A for anything else.
 */
using UnityEngine;
using InControl;

namespace CrossingSouls
{
	public class InputProfile : PlayerActionSet
	{
		public const string AZERTY					= "AZERTY";
		public PlayerAction Up;
		public PlayerAction Right;
		public PlayerAction Down;
		public PlayerAction Left;
		public PlayerTwoAxisAction LeftStick;
		public PlayerAction Pause;

		protected InControlInputModule _inputControlInputModule;
		protected string _keyboardLayout;

		public InputProfile(InControlInputModule inputControlInputModule, string keyboardLayout)
		{
			_inputControlInputModule						= inputControlInputModule;
			_keyboardLayout									= keyboardLayout;
			
			Up												= CreatePlayerAction("Up");
			Right											= CreatePlayerAction("Right");
			Down											= CreatePlayerAction("Down");
			Left											= CreatePlayerAction("Left");
			// InControl takes the axis parts in the order negative X, positive X, negative Y,
			// positive Y, so Left/Right drive X and Down/Up drive Y.
			LeftStick										= CreateTwoAxisPlayerAction(Left, Right, Down, Up);
			Pause											= CreatePlayerAction("Pause");

			_inputControlInputModule.MoveAction				= LeftStick;
		}

		protected virtual void ConfigureKeyBoard()
		{
			// The match is exact and case-sensitive. Any other string, including null, gets the
			// W/A keys.
			Up.AddDefaultBinding((_keyboardLayout == AZERTY ? Key.Z : Key.W));
			Right.AddDefaultBinding(Key.D);
			Down.AddDefaultBinding(Key.S);
			Left.AddDefaultBinding((_keyboardLayout == AZERTY ? Key.Q : Key.A));
			Pause.AddDefaultBinding(Key.Escape);
		}

		protected virtual void ConfigureGamePad()
		{
			Up.AddDefaultBinding(InputControlType.LeftStickUp);
			Right.AddDefaultBinding(InputControlType.LeftStickRight);
			Down.AddDefaultBinding(InputControlType.LeftStickDown);
			Left.AddDefaultBinding(InputControlType.LeftStickLeft);
			// Pause gets four control types, and any one of them triggers it.
			Pause.AddDefaultBinding(InputControlType.Pause);
			Pause.AddDefaultBinding(InputControlType.Menu);
			Pause.AddDefaultBinding(InputControlType.Start);
			Pause.AddDefaultBinding(InputControlType.Options);
		}
	}
}
