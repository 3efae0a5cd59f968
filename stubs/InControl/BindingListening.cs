// Stand-in for the InControl add-on: listening for a new binding (BindingListenOptions, BindingSourceListener,
// the mouse and device listeners; the key listener is the game's own KeyBindingSourceListener).
using System;
using UnityEngine;

namespace InControl
{
	public class BindingListenOptions
	{
		public bool IncludeControllers = true;
		public bool IncludeKeys = true;
		public bool IncludeMouseButtons = false;
		public bool IncludeModifiersAsFirstClassKeys = false;
		// 0: no limit. When an action is full, its oldest binding makes room.
		public uint MaxAllowedBindings = 0;
		public bool AllowDuplicateBindingsPerSet = false;

		// Return false to let the binding go and go on listening.
		public Func<PlayerAction, BindingSource, bool> OnBindingFound;
		public Action<PlayerAction, BindingSource> OnBindingAdded;
		public Action<PlayerAction, BindingSource, BindingSourceRejectionType> OnBindingRejected;
	}


	// The action set listening for a binding calls Reset when listening starts, then Listen once per update
	// with its listen options and the device it reads (the active device) until a listener returns a binding.
	public interface BindingSourceListener
	{
		void Reset();
		BindingSource Listen( BindingListenOptions listenOptions, InputDevice device );
	}


	// Waits for an update with no mouse button held, then returns the first button pressed.
	public class MouseBindingSourceListener : BindingSourceListener
	{
		static readonly Mouse[] buttons = { Mouse.LeftButton, Mouse.RightButton, Mouse.MiddleButton };
		bool wasReleased;

		public void Reset()
		{
			wasReleased = false;
		}

		public BindingSource Listen( BindingListenOptions listenOptions, InputDevice device )
		{
			if (!listenOptions.IncludeMouseButtons)
			{
				return null;
			}
			for (int i = 0; i < buttons.Length; i++)
			{
				if (Input.GetMouseButton( i ))
				{
					if (wasReleased)
					{
						Reset();
						return new MouseBindingSource( buttons[i] );
					}
					return null;
				}
			}
			wasReleased = true;
			return null;
		}
	}


	// Waits for an update with no control of the device on, then returns the first control turned on.
	public class DeviceBindingSourceListener : BindingSourceListener
	{
		bool wasReleased;

		public void Reset()
		{
			wasReleased = false;
		}

		public BindingSource Listen( BindingListenOptions listenOptions, InputDevice device )
		{
			if (!listenOptions.IncludeControllers || device == null || device == InputDevice.Null)
			{
				return null;
			}
			foreach (InputControlType control in Enum.GetValues( typeof(InputControlType) ))
			{
				if (control == InputControlType.None || control == InputControlType.Command ||
				    control == InputControlType.LeftStickX || control == InputControlType.LeftStickY ||
				    control == InputControlType.RightStickX || control == InputControlType.RightStickY)
				{
					continue;
				}
				if (device.GetControl( control ).State)
				{
					if (wasReleased)
					{
						Reset();
						return new DeviceBindingSource( control );
					}
					return null;
				}
			}
			wasReleased = true;
			return null;
		}
	}
}
