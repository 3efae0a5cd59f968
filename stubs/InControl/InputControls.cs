// Stand-in for the InControl add-on: one-axis and two-axis controls (value, state, press edges, dead zones).
using UnityEngine;

namespace InControl
{
	// A value that is set once per update; State is on while |Value| > StateThreshold, and the edges
	// (WasPressed, WasReleased) compare the state with the one of the previous update.
	public class OneAxisInputControl
	{
		public float LowerDeadZone = 0.0f;
		public float UpperDeadZone = 1.0f;
		public float StateThreshold = 0.0f;

		public ulong UpdateTick { get; private set; }
		public float RawValue { get; private set; }
		public float Value { get; private set; }
		public float LastValue { get; private set; }
		public bool State { get; private set; }
		public bool LastState { get; private set; }

		public bool IsPressed { get { return State; } }
		public bool WasPressed { get { return State && !LastState; } }
		public bool WasReleased { get { return !State && LastState; } }
		public bool HasChanged { get { return Value != LastValue; } }

		internal void UpdateWithValue( float rawValue, ulong updateTick )
		{
			LastValue = Value;
			LastState = State;
			RawValue = rawValue;
			Value = ApplyDeadZone( rawValue, LowerDeadZone, UpperDeadZone );
			State = Mathf.Abs( Value ) > StateThreshold;
			UpdateTick = updateTick;
		}

		public void ClearInputState()
		{
			RawValue = 0.0f;
			Value = 0.0f;
			LastValue = 0.0f;
			State = false;
			LastState = false;
		}

		internal static float ApplyDeadZone( float value, float lower, float upper )
		{
			var size = Mathf.Abs( value );
			if (size <= lower)
			{
				return 0.0f;
			}
			var range = upper - lower;
			var scaled = range > 0.0f ? Mathf.Clamp01( (size - lower) / range ) : 1.0f;
			return value < 0.0f ? -scaled : scaled;
		}
	}


	// One control of a device, named by its InputControlType.
	public class InputControl : OneAxisInputControl
	{
		public InputControl( string handle, InputControlType target )
		{
			Handle = handle;
			Target = target;
		}

		public string Handle { get; private set; }
		public InputControlType Target { get; private set; }
	}


	// Two axes (a stick, a d-pad, a two-axis action). The dead zone is circular: a vector shorter than
	// LowerDeadZone reads zero, lengths up to UpperDeadZone are stretched to 0..1.
	public class TwoAxisInputControl
	{
		public float LowerDeadZone = 0.0f;
		public float UpperDeadZone = 1.0f;
		public float StateThreshold = 0.0f;

		public ulong UpdateTick { get; private set; }
		public float X { get; private set; }
		public float Y { get; private set; }
		public Vector2 Value { get { return new Vector2( X, Y ); } }
		public Vector2 Vector { get { return Value; } }
		public Vector2 LastValue { get; private set; }
		public bool State { get; private set; }
		public bool LastState { get; private set; }

		public bool IsPressed { get { return State; } }
		public bool WasPressed { get { return State && !LastState; } }
		public bool WasReleased { get { return !State && LastState; } }
		public bool HasChanged { get { return Value != LastValue; } }

		internal void UpdateWithAxes( float x, float y, ulong updateTick )
		{
			LastValue = Value;
			LastState = State;
			x = Mathf.Clamp( x, -1.0f, 1.0f );
			y = Mathf.Clamp( y, -1.0f, 1.0f );
			var size = Mathf.Sqrt( x * x + y * y );
			var scaled = OneAxisInputControl.ApplyDeadZone( size, LowerDeadZone, UpperDeadZone );
			var factor = size > 0.0f ? scaled / size : 0.0f;
			X = x * factor;
			Y = y * factor;
			State = Mathf.Abs( X ) > StateThreshold || Mathf.Abs( Y ) > StateThreshold;
			UpdateTick = updateTick;
		}

		public void ClearInputState()
		{
			X = 0.0f;
			Y = 0.0f;
			LastValue = Vector2.zero;
			State = false;
			LastState = false;
		}
	}
}
