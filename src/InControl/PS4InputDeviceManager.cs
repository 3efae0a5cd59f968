/*
 * Polls each controller slot on every update and attaches or detaches its device with the input
 * manager when its connection state changes, remembering the last state per slot so each change is
 * handled once.
 */
namespace InControl
{
	public class PS4InputDeviceManager : InputDeviceManager
	{
		const int ms_maxDevices = 1;

		bool[] deviceConnected = new bool[ms_maxDevices];

		public PS4InputDeviceManager()
		{
			#region Add Devices

			for (int i = 0; i < ms_maxDevices; i++)
			{
				devices.Add(new PS4InputDevice(i));
			}

			#endregion

			// One update runs here so the starting connection state is synced before the first
			// poll.
			Update(0, 0.0f);
		}


		public override void Update(ulong updateTick, float deltaTime)
		{
			for (int i = 0; i < ms_maxDevices; i++)
			{
				var inputDevice = devices[i] as PS4InputDevice;
				if (inputDevice.IsConnected != deviceConnected[i])
				{
					if (inputDevice.IsConnected)
					{
						InputManager.AttachDevice(inputDevice);
						// A newly attached pad takes focus only when no device is active yet.
						if (InputManager.ActiveDevice == InputDevice.Null)
						{
							inputDevice.RequestActivation();
						}
					}
					else
					{
						InputManager.DetachDevice(inputDevice);
					}

					deviceConnected[i] = inputDevice.IsConnected;
				}
			}
		}


		internal static void Enable()
		{
			if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.PS4)
			{
				InputManager.HideDevicesWithProfile(typeof(InControl.PlayStation4Profile));
				InputManager.AddDeviceManager<PS4InputDeviceManager>();
			}
		}
	}
}
