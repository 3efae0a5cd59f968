// Stand-in for the InControl add-on: KeyCombo (keys held together), read through the engine's Input.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
	// A set of keys pressed together. A value type: a copy never sees later changes of the original.
	public struct KeyCombo
	{
		Key[] includeKeys;

		public KeyCombo( params Key[] keys )
		{
			includeKeys = null;
			for (int i = 0; i < keys.Length; i++)
			{
				Add( keys[i] );
			}
		}

		public int IncludeCount
		{
			get { return includeKeys == null ? 0 : includeKeys.Length; }
		}

		public void Add( Key key )
		{
			if (key == Key.None || Contains( key ))
			{
				return;
			}
			var keys = new Key[IncludeCount + 1];
			if (includeKeys != null)
			{
				Array.Copy( includeKeys, keys, includeKeys.Length );
			}
			keys[keys.Length - 1] = key;
			includeKeys = keys;
		}

		public void Clear()
		{
			includeKeys = null;
		}

		bool Contains( Key key )
		{
			return includeKeys != null && Array.IndexOf( includeKeys, key ) >= 0;
		}

		// Every key of the combo is held (an empty combo never is).
		public bool IsPressed
		{
			get
			{
				if (IncludeCount == 0)
				{
					return false;
				}
				for (int i = 0; i < includeKeys.Length; i++)
				{
					if (!Input.GetKey( ToKeyCode( includeKeys[i] ) ))
					{
						return false;
					}
				}
				return true;
			}
		}

		// The keys held now. Held modifiers (Shift, Control, Alt) are part of it; unless modifiersAsKeys, they
		// alone make no combo (an empty one is returned).
		public static KeyCombo Detect( bool modifiersAsKeys )
		{
			var keyCombo = new KeyCombo();
			var hasOtherKey = false;
			foreach (Key key in Enum.GetValues( typeof(Key) ))
			{
				if (key != Key.None && Input.GetKey( ToKeyCode( key ) ))
				{
					keyCombo.Add( key );
					hasOtherKey |= !IsModifier( key );
				}
			}
			if (!modifiersAsKeys && !hasOtherKey)
			{
				keyCombo.Clear();
			}
			return keyCombo;
		}

		static bool IsModifier( Key key )
		{
			return key == Key.LeftShift || key == Key.LeftControl || key == Key.LeftAlt;
		}

		/// <summary>
		/// Only the keys listed below map to an engine key code; any other key gives KeyCode.None,
		/// so IsPressed and Detect never see it held. The add-on maps every key of its enum.
		/// </summary>
		internal static KeyCode ToKeyCode( Key key )
		{
			switch (key)
			{
				case Key.Space: return KeyCode.Space;
				case Key.Return: return KeyCode.Return;
				case Key.Escape: return KeyCode.Escape;
				case Key.Tab: return KeyCode.Tab;
				case Key.Delete: return KeyCode.Delete;
				case Key.UpArrow: return KeyCode.UpArrow;
				case Key.DownArrow: return KeyCode.DownArrow;
				case Key.LeftArrow: return KeyCode.LeftArrow;
				case Key.RightArrow: return KeyCode.RightArrow;
				case Key.LeftShift: return KeyCode.LeftShift;
				case Key.LeftControl: return KeyCode.LeftControl;
				case Key.LeftAlt: return KeyCode.LeftAlt;
				case Key.A: return KeyCode.A;
				case Key.D: return KeyCode.D;
				case Key.E: return KeyCode.E;
				case Key.I: return KeyCode.I;
				case Key.Q: return KeyCode.Q;
				case Key.S: return KeyCode.S;
				case Key.W: return KeyCode.W;
				case Key.Z: return KeyCode.Z;
				case Key.Key1: return KeyCode.Alpha1;
				case Key.Key2: return KeyCode.Alpha2;
				case Key.Key3: return KeyCode.Alpha3;
			}
			return KeyCode.None;
		}

		static string KeyName( Key key )
		{
			switch (key)
			{
				case Key.UpArrow: return "Up";
				case Key.DownArrow: return "Down";
				case Key.LeftArrow: return "Left";
				case Key.RightArrow: return "Right";
				case Key.LeftShift: return "Left Shift";
				case Key.LeftControl: return "Left Control";
				case Key.LeftAlt: return "Left Alt";
				case Key.Key1: return "1";
				case Key.Key2: return "2";
				case Key.Key3: return "3";
			}
			return key.ToString();
		}

		// Key names joined by " + ", e.g. "Left Alt + W".
		public override string ToString()
		{
			if (IncludeCount == 0)
			{
				return "";
			}
			var names = new string[includeKeys.Length];
			for (int i = 0; i < names.Length; i++)
			{
				names[i] = KeyName( includeKeys[i] );
			}
			return string.Join( " + ", names );
		}

		// Same keys, in any order.
		public bool Equals( KeyCombo other )
		{
			if (IncludeCount != other.IncludeCount)
			{
				return false;
			}
			for (int i = 0; i < IncludeCount; i++)
			{
				if (!other.Contains( includeKeys[i] ))
				{
					return false;
				}
			}
			return true;
		}

		public override bool Equals( object other )
		{
			return other is KeyCombo && Equals( (KeyCombo) other );
		}

		public override int GetHashCode()
		{
			var hash = 0;
			for (int i = 0; i < IncludeCount; i++)
			{
				hash ^= 1 << (int) includeKeys[i];
			}
			return hash;
		}

		internal IEnumerable<Key> Keys
		{
			get { return includeKeys ?? new Key[0]; }
		}
	}
}
