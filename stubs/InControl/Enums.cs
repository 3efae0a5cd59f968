// Stand-in for the InControl add-on: its enums (keys, mouse controls, device controls, binding kinds, device kinds).
namespace InControl
{
	// Keyboard keys a binding can name (the ones the game binds); Key.ToKeyCode maps them to the engine's KeyCode.
	public enum Key
	{
		None,
		Space,
		Return,
		Escape,
		Tab,
		Delete,
		UpArrow,
		DownArrow,
		LeftArrow,
		RightArrow,
		LeftShift,
		LeftControl,
		LeftAlt,
		A,
		D,
		E,
		I,
		Q,
		S,
		W,
		Z,
		Key1,
		Key2,
		Key3
	}

	public enum Mouse
	{
		None,
		LeftButton,
		RightButton,
		MiddleButton,
		NegativeX,
		PositiveX,
		NegativeY,
		PositiveY
	}

	public enum InputControlType
	{
		None,
		LeftStickUp,
		LeftStickDown,
		LeftStickLeft,
		LeftStickRight,
		LeftStickButton,
		RightStickUp,
		RightStickDown,
		RightStickLeft,
		RightStickRight,
		RightStickButton,
		DPadUp,
		DPadDown,
		DPadLeft,
		DPadRight,
		LeftTrigger,
		RightTrigger,
		LeftBumper,
		RightBumper,
		Action1,
		Action2,
		Action3,
		Action4,
		Back,
		Start,
		Select,
		Options,
		Pause,
		Menu,
		View,
		TouchPadButton,
		LeftStickX,
		LeftStickY,
		RightStickX,
		RightStickY,
		Command
	}

	public enum BindingSourceType
	{
		None,
		DeviceBindingSource,
		KeyBindingSource,
		MouseBindingSource,
		UnknownDeviceBindingSource
	}

	public enum BindingSourceRejectionType
	{
		None,
		DuplicateBindingOnAction,
		DuplicateBindingOnActionSet
	}

	public enum InputDeviceClass
	{
		Unknown,
		Controller,
		Keyboard,
		Mouse
	}

	public enum InputDeviceStyle
	{
		Unknown,
		Xbox360,
		XboxOne,
		PlayStation2,
		PlayStation3,
		PlayStation4
	}
}
