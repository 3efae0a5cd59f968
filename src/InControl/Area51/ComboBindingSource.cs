/*
 * Binding source that is active only while every one of a list of terms holds at once. Each term
 * pairs a device, mouse or key binding with one test: pressed, not pressed, pressed this update or
 * released this update. The When overloads append terms and return the same instance so calls can
 * be chained. GetState queries the terms in order and reports true only if every one passes.
 * Equality compares term lists in order, and the binding reports no device, an unknown class and
 * style, and writes or reads nothing when saved or loaded.
 */
using System.Collections.Generic;
using System.IO;


namespace InControl.Area51
{
	public class ComboBindingSource : BindingSource
	{
		public enum EventType
		{
			IsPressed,
			IsNotPressed,
			WasPressed,
			WasReleased
		}

		/// <summary>
		/// A single condition; thisState and lastState hold the binding's state from the current
		/// and the previous Query, which the edge tests compare.
		/// </summary>
		class Term
		{
			public EventType eventType;
			public BindingSource bindingSource;
			public bool thisState;
			public bool lastState;

			public bool Query( InputDevice device )
			{
				// Each call shifts the stored state, so the edge events assume one Query per
				// update: a second call in the same update sees lastState equal to thisState, and
				// WasPressed turns false.
				lastState = thisState;
				thisState = bindingSource.GetState( device );
				switch (eventType)
				{
					case EventType.IsPressed:
						return thisState;
					case EventType.IsNotPressed:
						return !thisState;
					case EventType.WasPressed:
						return thisState && !lastState;
					case EventType.WasReleased:
						return !thisState && lastState;
				}
				return false;
			}


			public bool IsSameAs( Term other )
			{
				if (other == null)
				{
					return false;
				}

				// Compares only the event type and the binding with ==; the stored states are
				// ignored.
				return (eventType == other.eventType) && (bindingSource == other.bindingSource);
			}
		}


		List<Term> terms;


		public ComboBindingSource()
		{
			terms = new List<Term>();
		}


		/// <summary>
		/// Terms are kept in the order they are added, which matters for Equals; GetState queries
		/// every term on each call.
		/// </summary>
		public ComboBindingSource When( EventType eventType, BindingSource bindingSource )
		{
			var term = new Term
			{
				eventType = eventType,
				bindingSource = bindingSource
			};

			terms.Add( term );

			return this;
		}


		public ComboBindingSource When( EventType eventType, InputControlType control )
		{
			return When( eventType, new DeviceBindingSource( control ) );
		}


		public ComboBindingSource WhenIsPressed( InputControlType control )
		{
			return When( EventType.IsPressed, new DeviceBindingSource( control ) );
		}


		public ComboBindingSource WhenIsNotPressed( InputControlType control )
		{
			return When( EventType.IsNotPressed, new DeviceBindingSource( control ) );
		}


		public ComboBindingSource WhenWasPressed( InputControlType control )
		{
			return When( EventType.WasPressed, new DeviceBindingSource( control ) );
		}


		public ComboBindingSource WhenWasReleased( InputControlType control )
		{
			return When( EventType.WasReleased, new DeviceBindingSource( control ) );
		}


		public ComboBindingSource When( EventType eventType, Mouse control )
		{
			return When( eventType, new MouseBindingSource( control ) );
		}


		public ComboBindingSource WhenIsPressed( Mouse control )
		{
			return When( EventType.IsPressed, new MouseBindingSource( control ) );
		}


		public ComboBindingSource WhenIsNotPressed( Mouse control )
		{
			return When( EventType.IsNotPressed, new MouseBindingSource( control ) );
		}


		public ComboBindingSource WhenWasPressed( Mouse control )
		{
			return When( EventType.WasPressed, new MouseBindingSource( control ) );
		}


		public ComboBindingSource WhenWasReleased( Mouse control )
		{
			return When( EventType.WasReleased, new MouseBindingSource( control ) );
		}


		public ComboBindingSource When( EventType eventType, KeyCombo keyCombo )
		{
			return When( eventType, new KeyBindingSource( keyCombo ) );
		}


		public ComboBindingSource WhenIsPressed( KeyCombo keyCombo )
		{
			return When( EventType.IsPressed, new KeyBindingSource( keyCombo ) );
		}


		public ComboBindingSource WhenIsNotPressed( KeyCombo keyCombo )
		{
			return When( EventType.IsNotPressed, new KeyBindingSource( keyCombo ) );
		}


		public ComboBindingSource WhenWasPressed( KeyCombo keyCombo )
		{
			return When( EventType.WasPressed, new KeyBindingSource( keyCombo ) );
		}


		public ComboBindingSource WhenWasReleased( KeyCombo keyCombo )
		{
			return When( EventType.WasReleased, new KeyBindingSource( keyCombo ) );
		}


		public ComboBindingSource When( EventType eventType, params Key[] keys )
		{
			return When( eventType, new KeyBindingSource( keys ) );
		}


		public ComboBindingSource WhenIsPressed( params Key[] keys )
		{
			return When( EventType.IsPressed, new KeyBindingSource( keys ) );
		}


		public ComboBindingSource WhenIsNotPressed( params Key[] keys )
		{
			return When( EventType.IsNotPressed, new KeyBindingSource( keys ) );
		}


		public ComboBindingSource WhenWasPressed( params Key[] keys )
		{
			return When( EventType.WasPressed, new KeyBindingSource( keys ) );
		}


		public ComboBindingSource WhenWasReleased( params Key[] keys )
		{
			return When( EventType.WasReleased, new KeyBindingSource( keys ) );
		}


		/// <summary>
		/// Maps the combined state to 1 or 0; the combo has no analog value.
		/// </summary>
		public override float GetValue( InputDevice inputDevice )
		{
			return GetState( inputDevice ) ? 1.0f : 0.0f;
		}


		public override bool GetState( InputDevice inputDevice )
		{
			var count = terms.Count;
			// A combo with no terms is never active.
			if (count == 0)
			{
				return false;
			}

			var result = true;
			for (int i = 0; i < count; i++)
			{
				// Every term is queried each update, even after one fails, so each term's stored
				// states stay current and the edge tests compare consecutive updates.
				if (!terms[i].Query( inputDevice ))
				{
					result = false;
				}
			}

			return result;
		}


		public override string Name
		{
			get
			{
				return "ComboBindingSource";
			}
		}


		public override string DeviceName
		{
			get
			{
				return string.Empty;
			}
		}


		public override InputDeviceClass DeviceClass
		{
			get
			{
				return InputDeviceClass.Unknown;
			}
		}


		public override InputDeviceStyle DeviceStyle
		{
			get
			{
				return InputDeviceStyle.Unknown;
			}
		}


		/// <summary>
		/// Lists match only when they are the same length and each position holds the same event
		/// and binding, so order matters.
		/// </summary>
		bool AllTermsAreEqual( List<Term> otherTerms )
		{
			if (otherTerms == null || terms.Count != otherTerms.Count)
			{
				return false;
			}

			var count = terms.Count;
			for (int i = 0; i < count; i++)
			{
				if (!terms[i].IsSameAs( otherTerms[i] ))
				{
					return false;
				}
			}

			return true;
		}


		public override bool Equals( BindingSource other )
		{
			// Any binding that is not a combo fails through the null result of the as cast.
			var comboBindingSource = other as ComboBindingSource;
			if (other == null)
			{
				return false;
			}
 
			return comboBindingSource != null && AllTermsAreEqual( comboBindingSource.terms );
		}


		public override bool Equals( object other )
		{
			if (other == null)
			{
				return false;
			}

			var comboBindingSource = other as ComboBindingSource;
			return comboBindingSource != null && AllTermsAreEqual( comboBindingSource.terms );
		}


		public override int GetHashCode()
		{
			unchecked
			{
				var hash = 17;
				foreach (var term in terms)
				{
					hash = hash * 31 + (int) term.eventType;
					hash = hash * 31 + (ReferenceEquals( term.bindingSource, null ) ? 0 : term.bindingSource.GetHashCode());
				}
				return hash;
			}
		}


		public override BindingSourceType BindingSourceType
		{
			get
			{
				return BindingSourceType.None;
			}
		}


		internal override void Save( BinaryWriter writer )
		{
		}


		internal override void Load( BinaryReader reader, ushort dataFormatVersion )
		{
		}
	}
}
