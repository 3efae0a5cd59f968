/*
 * Wraps one console controller on the shared PlayStation 4 profile and checks light bar and rumble
 * requests, reporting invalid ones through Unity's error log.
 */
using System;
using UnityEngine;


namespace InControl
{
	public class PS4InputDevice : UnityInputDevice
	{
		static readonly UnityInputDeviceProfile
			ms_profile = new PlayStation4Profile();

		int m_padId;

		public PS4InputDevice(int padId) :
			base(ms_profile, padId + 1, "PS4InputDevice")
		{
			m_padId = padId;
		}

		public bool IsConnected
		{
			get { return false; }
		}

		public override void SetLightColor(float red, float green, float blue)
		{
			// Each channel is clamped to 0..1 and scaled to a rounded 0..255 value, so 0.04
			// becomes 10 and 1.5 becomes 255.
			int r = Mathf.RoundToInt(255.0f * Mathf.Clamp01(red));
			int g = Mathf.RoundToInt(255.0f * Mathf.Clamp01(green));
			int b = Mathf.RoundToInt(255.0f * Mathf.Clamp01(blue));

			// The DS4 light bar cannot be turned off.
			const int minColorValue = 13;
			// Only an all-dim colour is rejected; 13 in any one channel, about 0.05 before
			// scaling, is enough to pass.
			if (r < minColorValue && g < minColorValue && b < minColorValue)
			{
				Debug.LogError(String.Format("Invalid controller light color ({0}, {1}, {2}). DS4 light bar cannot be turned off, so at least one channel must be >= 0.05", red, green, blue));
			}
		}

		public override void ResetLightColor()
		{
		}


		public override void Vibrate(float leftMotor, float rightMotor)
		{
			// Rumble strengths must match exactly; a mismatch is only logged, nothing is thrown.
			if (leftMotor != rightMotor)
			{
				Debug.LogError(String.Format("leftMotor ({0}) != rightMotor ({1}). PS4 does not support different values for left/right", leftMotor, rightMotor));
			}
		}
	}
}
