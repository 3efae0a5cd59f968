// Stand-in for the InControl add-on: UnityInputDevice, device profiles (UnityInputDeviceProfile, PlayStation4Profile)
// and InputDeviceManager.
using System.Collections.Generic;

namespace InControl
{
	// Describes a kind of pad: its name and style are given to the devices made with it.
	public class UnityInputDeviceProfile
	{
		public UnityInputDeviceProfile()
		{
			Name = "";
			Meta = "";
			DeviceClass = InputDeviceClass.Controller;
			DeviceStyle = InputDeviceStyle.Unknown;
		}

		public string Name { get; protected set; }
		public string Meta { get; protected set; }
		public InputDeviceClass DeviceClass { get; protected set; }
		public InputDeviceStyle DeviceStyle { get; protected set; }
	}


	public class PlayStation4Profile : UnityInputDeviceProfile
	{
		public PlayStation4Profile()
		{
			Name = "PlayStation 4 Controller";
			Meta = "PlayStation 4 Controller";
			DeviceClass = InputDeviceClass.Controller;
			DeviceStyle = InputDeviceStyle.PlayStation4;
		}
	}


	// A pad on an engine joystick slot, described by its profile. Its control values come from
	// InputDevice.SetControlValue like any device's.
	public class UnityInputDevice : InputDevice
	{
		public UnityInputDevice( UnityInputDeviceProfile profile, int joystickId, string joystickName )
			: base( profile.Name )
		{
			Profile = profile;
			JoystickId = joystickId;
			Meta = string.IsNullOrEmpty( profile.Meta ) ? joystickName : profile.Meta;
			DeviceClass = profile.DeviceClass;
			DeviceStyle = profile.DeviceStyle;
		}

		public UnityInputDeviceProfile Profile { get; private set; }
		public int JoystickId { get; private set; }
	}


	// Finds devices and attaches them to the InputManager; InputManager calls Update once per frame.
	public abstract class InputDeviceManager
	{
		protected List<InputDevice> devices = new List<InputDevice>();

		public abstract void Update( ulong updateTick, float deltaTime );
	}
}
