// Stand-in for the InControl add-on: BindingSource and its kinds (keys, mouse, device controls).
using System;
using System.IO;
using UnityEngine;

namespace InControl
{
	// What an action is bound to. GetValue reads it (0..1) from the engine's Input or from the given device.
	public abstract class BindingSource : IEquatable<BindingSource>
	{
		public abstract float GetValue( InputDevice inputDevice );
		public abstract bool GetState( InputDevice inputDevice );
		public abstract string Name { get; }
		public abstract string DeviceName { get; }
		public abstract InputDeviceClass DeviceClass { get; }
		public abstract InputDeviceStyle DeviceStyle { get; }
		public abstract BindingSourceType BindingSourceType { get; }
		public abstract bool Equals( BindingSource other );
		internal abstract void Save( BinaryWriter writer );
		internal abstract void Load( BinaryReader reader, ushort dataFormatVersion );

		public override bool Equals( object other )
		{
			return Equals( other as BindingSource );
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public static bool operator ==( BindingSource a, BindingSource b )
		{
			if (ReferenceEquals( a, b ))
			{
				return true;
			}
			if ((object) a == null || (object) b == null)
			{
				return false;
			}
			return a.Equals( b );
		}

		public static bool operator !=( BindingSource a, BindingSource b )
		{
			return !(a == b);
		}
	}


	public class KeyBindingSource : BindingSource
	{
		public KeyBindingSource( KeyCombo keyCombo )
		{
			Control = keyCombo;
		}

		public KeyBindingSource( params Key[] keys )
		{
			Control = new KeyCombo( keys );
		}

		public KeyCombo Control { get; private set; }

		public override float GetValue( InputDevice inputDevice )
		{
			return Control.IsPressed ? 1.0f : 0.0f;
		}

		public override bool GetState( InputDevice inputDevice )
		{
			return Control.IsPressed;
		}

		public override string Name { get { return Control.ToString(); } }
		public override string DeviceName { get { return "Keyboard"; } }
		public override InputDeviceClass DeviceClass { get { return InputDeviceClass.Keyboard; } }
		public override InputDeviceStyle DeviceStyle { get { return InputDeviceStyle.Unknown; } }
		public override BindingSourceType BindingSourceType { get { return BindingSourceType.KeyBindingSource; } }

		public override bool Equals( BindingSource other )
		{
			var keyBindingSource = other as KeyBindingSource;
			return keyBindingSource != null && Control.Equals( keyBindingSource.Control );
		}

		public override int GetHashCode()
		{
			return Control.GetHashCode();
		}

		/// <summary>
		/// Writes the key count and then each key as an int, and Load reads that back while
		/// ignoring dataFormatVersion; in InControl, KeyCombo saves and loads its own packed
		/// format, which depends on the version, so the two formats differ.
		/// </summary>
		internal override void Save( BinaryWriter writer )
		{
			writer.Write( Control.IncludeCount );
			foreach (var key in Control.Keys)
			{
				writer.Write( (int) key );
			}
		}

		internal override void Load( BinaryReader reader, ushort dataFormatVersion )
		{
			var keyCombo = new KeyCombo();
			var count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				keyCombo.Add( (Key) reader.ReadInt32() );
			}
			Control = keyCombo;
		}
	}


	public class MouseBindingSource : BindingSource
	{
		public MouseBindingSource( Mouse mouseControl )
		{
			Control = mouseControl;
		}

		public Mouse Control { get; private set; }

		// Buttons from Input.GetMouseButton; axes from Input.GetAxisRaw("Mouse X"/"Mouse Y"), one sign each.
		public override float GetValue( InputDevice inputDevice )
		{
			// The mouse axes give the raw Input.GetAxisRaw value, unlike InControl, which
			// multiplies mouse movement by the scale factors of MouseBindingSource.
			switch (Control)
			{
				case Mouse.LeftButton: return Input.GetMouseButton( 0 ) ? 1.0f : 0.0f;
				case Mouse.RightButton: return Input.GetMouseButton( 1 ) ? 1.0f : 0.0f;
				case Mouse.MiddleButton: return Input.GetMouseButton( 2 ) ? 1.0f : 0.0f;
				case Mouse.NegativeX: return Mathf.Max( 0.0f, -Input.GetAxisRaw( "Mouse X" ) );
				case Mouse.PositiveX: return Mathf.Max( 0.0f, Input.GetAxisRaw( "Mouse X" ) );
				case Mouse.NegativeY: return Mathf.Max( 0.0f, -Input.GetAxisRaw( "Mouse Y" ) );
				case Mouse.PositiveY: return Mathf.Max( 0.0f, Input.GetAxisRaw( "Mouse Y" ) );
			}
			return 0.0f;
		}

		public override bool GetState( InputDevice inputDevice )
		{
			return GetValue( inputDevice ) > 0.0f;
		}

		public override string Name { get { return Control.ToString(); } }
		public override string DeviceName { get { return "Mouse"; } }
		public override InputDeviceClass DeviceClass { get { return InputDeviceClass.Mouse; } }
		public override InputDeviceStyle DeviceStyle { get { return InputDeviceStyle.Unknown; } }
		public override BindingSourceType BindingSourceType { get { return BindingSourceType.MouseBindingSource; } }

		public override bool Equals( BindingSource other )
		{
			var mouseBindingSource = other as MouseBindingSource;
			return mouseBindingSource != null && Control == mouseBindingSource.Control;
		}

		public override int GetHashCode()
		{
			return Control.GetHashCode();
		}

		internal override void Save( BinaryWriter writer )
		{
			writer.Write( (int) Control );
		}

		internal override void Load( BinaryReader reader, ushort dataFormatVersion )
		{
			Control = (Mouse) reader.ReadInt32();
		}
	}


	public class DeviceBindingSource : BindingSource
	{
		public DeviceBindingSource( InputControlType control )
		{
			Control = control;
		}

		public InputControlType Control { get; private set; }

		// The control's value on the given device (the action set passes the active device).
		public override float GetValue( InputDevice inputDevice )
		{
			return inputDevice == null ? 0.0f : inputDevice.GetControl( Control ).Value;
		}

		public override bool GetState( InputDevice inputDevice )
		{
			return inputDevice != null && inputDevice.GetControl( Control ).State;
		}

		public override string Name { get { return Control.ToString(); } }
		/// <summary>
		/// DeviceName, DeviceClass and DeviceStyle are fixed values in this stub, whereas InControl
		/// takes them from the device of the action set the binding belongs to.
		/// </summary>
		public override string DeviceName { get { return "Controller"; } }
		public override InputDeviceClass DeviceClass { get { return InputDeviceClass.Controller; } }
		public override InputDeviceStyle DeviceStyle { get { return InputDeviceStyle.Unknown; } }
		public override BindingSourceType BindingSourceType { get { return BindingSourceType.DeviceBindingSource; } }

		public override bool Equals( BindingSource other )
		{
			var deviceBindingSource = other as DeviceBindingSource;
			return deviceBindingSource != null && Control == deviceBindingSource.Control;
		}

		public override int GetHashCode()
		{
			return Control.GetHashCode();
		}

		internal override void Save( BinaryWriter writer )
		{
			writer.Write( (int) Control );
		}

		internal override void Load( BinaryReader reader, ushort dataFormatVersion )
		{
			Control = (InputControlType) reader.ReadInt32();
		}
	}
}
