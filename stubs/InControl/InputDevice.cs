// Stand-in for the InControl add-on: InputDevice (a pad whose control values the host or a test sets).
using System;
using UnityEngine;

namespace InControl
{
	// A controller. Its controls take the values given to SetControlValue (the stand-in's own setter, for the
	// host and the tests) when the InputManager updates it, once per frame. Sticks read the sum of their axis
	// (LeftStickX/Y, -1..1) and direction (LeftStickLeft/Right/Up/Down, 0..1) values, through the stick's
	// circular dead zone; DPad gathers DPadUp/Down/Left/Right; Command is on while any menu button is.
	public class InputDevice
	{
		public static readonly InputDevice Null = new InputDevice( "None" );

		static readonly InputControlType[] commandControls =
		{
			InputControlType.Back, InputControlType.Start, InputControlType.Select, InputControlType.Options,
			InputControlType.Pause, InputControlType.Menu, InputControlType.View, InputControlType.TouchPadButton
		};

		readonly InputControl[] controls;
		readonly float[] pendingValues;

		public InputDevice( string name )
		{
			Name = name;
			Meta = "";
			DeviceClass = InputDeviceClass.Controller;
			DeviceStyle = InputDeviceStyle.Unknown;

			var count = Enum.GetValues( typeof(InputControlType) ).Length;
			controls = new InputControl[count];
			pendingValues = new float[count];
			for (int i = 0; i < count; i++)
			{
				var type = (InputControlType) i;
				controls[i] = new InputControl( type.ToString(), type );
			}

			LeftStick = new TwoAxisInputControl();
			RightStick = new TwoAxisInputControl();
			DPad = new TwoAxisInputControl();
			ResetDeadZones();
		}

		// Name, Meta, DeviceClass and DeviceStyle have setters here so that a host or a test can describe its pad.
		public string Name { get; set; }
		public string Meta { get; set; }
		public InputDeviceClass DeviceClass { get; set; }
		public InputDeviceStyle DeviceStyle { get; set; }

		public bool IsAttached { get; internal set; }
		public ulong LastChangeTick { get; private set; }
		public float LastChangedTime { get; private set; }

		// On while any control is on.
		public bool IsActive
		{
			get
			{
				for (int i = 1; i < controls.Length; i++)
				{
					if (controls[i].State)
					{
						return true;
					}
				}
				return false;
			}
		}

		public TwoAxisInputControl LeftStick { get; private set; }
		public TwoAxisInputControl RightStick { get; private set; }
		public TwoAxisInputControl DPad { get; private set; }

		public InputControl GetControl( InputControlType controlType )
		{
			var index = (int) controlType;
			return index >= 0 && index < controls.Length ? controls[index] : controls[0];
		}

		public InputControl this[ InputControlType controlType ]
		{
			get { return GetControl( controlType ); }
		}

		public InputControl Action1 { get { return GetControl( InputControlType.Action1 ); } }
		public InputControl Action2 { get { return GetControl( InputControlType.Action2 ); } }
		public InputControl Action3 { get { return GetControl( InputControlType.Action3 ); } }
		public InputControl Action4 { get { return GetControl( InputControlType.Action4 ); } }
		public InputControl DPadUp { get { return GetControl( InputControlType.DPadUp ); } }
		public InputControl DPadDown { get { return GetControl( InputControlType.DPadDown ); } }
		public InputControl DPadLeft { get { return GetControl( InputControlType.DPadLeft ); } }
		public InputControl DPadRight { get { return GetControl( InputControlType.DPadRight ); } }
		public InputControl LeftTrigger { get { return GetControl( InputControlType.LeftTrigger ); } }
		public InputControl RightTrigger { get { return GetControl( InputControlType.RightTrigger ); } }
		public InputControl LeftBumper { get { return GetControl( InputControlType.LeftBumper ); } }
		public InputControl RightBumper { get { return GetControl( InputControlType.RightBumper ); } }
		public InputControl Command { get { return GetControl( InputControlType.Command ); } }

		// The stand-in's own setter (not an InControl API): the value the control reads from the next update on
		// (buttons and triggers 0..1, LeftStickX/Y and RightStickX/Y -1..1). It stays until set again.
		public void SetControlValue( InputControlType controlType, float value )
		{
			var index = (int) controlType;
			if (index > 0 && index < pendingValues.Length && controlType != InputControlType.Command)
			{
				pendingValues[index] = value;
			}
		}

		// Reads the values set, applies dead zones; LastChangeTick moves when any value changed.
		public virtual void Update( ulong updateTick, float deltaTime )
		{
			var changed = false;

			UpdateStick( LeftStick, InputControlType.LeftStickX, InputControlType.LeftStickY, InputControlType.LeftStickLeft,
			             InputControlType.LeftStickRight, InputControlType.LeftStickDown, InputControlType.LeftStickUp, updateTick );
			UpdateStick( RightStick, InputControlType.RightStickX, InputControlType.RightStickY, InputControlType.RightStickLeft,
			             InputControlType.RightStickRight, InputControlType.RightStickDown, InputControlType.RightStickUp, updateTick );
			changed |= LeftStick.HasChanged || RightStick.HasChanged;

			var commandValue = 0.0f;
			for (int i = 1; i < controls.Length; i++)
			{
				var type = (InputControlType) i;
				if (IsStickControl( type ) || type == InputControlType.Command)
				{
					continue;
				}
				controls[i].UpdateWithValue( pendingValues[i], updateTick );
				changed |= controls[i].HasChanged;
				if (Array.IndexOf( commandControls, type ) >= 0)
				{
					commandValue = Mathf.Max( commandValue, Mathf.Abs( controls[i].Value ) );
				}
			}
			Command.UpdateWithValue( commandValue, updateTick );

			DPad.UpdateWithAxes( DPadRight.Value - DPadLeft.Value, DPadUp.Value - DPadDown.Value, updateTick );

			if (changed)
			{
				LastChangeTick = updateTick;
				LastChangedTime = Time.realtimeSinceStartup;
			}
		}

		void UpdateStick( TwoAxisInputControl stick, InputControlType x, InputControlType y, InputControlType left,
		                  InputControlType right, InputControlType down, InputControlType up, ulong updateTick )
		{
			var rawX = pendingValues[(int) x] + pendingValues[(int) right] - pendingValues[(int) left];
			var rawY = pendingValues[(int) y] + pendingValues[(int) up] - pendingValues[(int) down];
			stick.UpdateWithAxes( rawX, rawY, updateTick );
			GetControl( x ).UpdateWithValue( stick.X, updateTick );
			GetControl( y ).UpdateWithValue( stick.Y, updateTick );
			GetControl( left ).UpdateWithValue( Mathf.Max( 0.0f, -stick.X ), updateTick );
			GetControl( right ).UpdateWithValue( Mathf.Max( 0.0f, stick.X ), updateTick );
			GetControl( down ).UpdateWithValue( Mathf.Max( 0.0f, -stick.Y ), updateTick );
			GetControl( up ).UpdateWithValue( Mathf.Max( 0.0f, stick.Y ), updateTick );
		}

		static bool IsStickControl( InputControlType type )
		{
			switch (type)
			{
				case InputControlType.LeftStickX:
				case InputControlType.LeftStickY:
				case InputControlType.LeftStickLeft:
				case InputControlType.LeftStickRight:
				case InputControlType.LeftStickUp:
				case InputControlType.LeftStickDown:
				case InputControlType.RightStickX:
				case InputControlType.RightStickY:
				case InputControlType.RightStickLeft:
				case InputControlType.RightStickRight:
				case InputControlType.RightStickUp:
				case InputControlType.RightStickDown:
					return true;
			}
			return false;
		}

		// Makes this device the active one when the InputManager next picks it (this update if asked from a
		// device manager's Update, else the next one); it counts as input newer than any of that update.
		public void RequestActivation()
		{
			LastChangeTick = InputManager.CurrentTick + 1;
			LastChangedTime = Time.realtimeSinceStartup;
		}

		// What the pad was last told (the stand-in's own read-back, not an InControl API).
		public float LeftMotorSpeed { get; private set; }
		public float RightMotorSpeed { get; private set; }
		public Color LightColor { get; private set; }

		public virtual void Vibrate( float leftMotor, float rightMotor )
		{
			LeftMotorSpeed = leftMotor;
			RightMotorSpeed = rightMotor;
		}

		public void Vibrate( float intensity )
		{
			Vibrate( intensity, intensity );
		}

		public void StopVibration()
		{
			Vibrate( 0.0f, 0.0f );
		}

		public virtual void SetLightColor( float red, float green, float blue )
		{
			LightColor = new Color( red, green, blue, 1.0f );
		}

		public void SetLightColor( Color color )
		{
			SetLightColor( color.r, color.g, color.b );
		}

		public virtual void ResetLightColor()
		{
			LightColor = new Color( 0.0f, 0.0f, 0.0f, 0.0f );
		}

		// Back to a fresh device: values set, controls, motors, light and dead zones (InputManager's reset calls it on Null).
		internal void ResetState()
		{
			for (int i = 0; i < controls.Length; i++)
			{
				pendingValues[i] = 0.0f;
				controls[i].ClearInputState();
			}
			LeftStick.ClearInputState();
			RightStick.ClearInputState();
			DPad.ClearInputState();
			ResetDeadZones();
			LeftMotorSpeed = 0.0f;
			RightMotorSpeed = 0.0f;
			LightColor = new Color( 0.0f, 0.0f, 0.0f, 0.0f );
			LastChangeTick = 0;
			LastChangedTime = 0.0f;
		}

		void ResetDeadZones()
		{
			LeftStick.LowerDeadZone = 0.2f;
			LeftStick.UpperDeadZone = 0.9f;
			RightStick.LowerDeadZone = 0.2f;
			RightStick.UpperDeadZone = 0.9f;
		}
	}
}
