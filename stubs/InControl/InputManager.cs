// Stand-in for the InControl add-on: InputManager (devices, device managers, the active device, the per-frame update).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using UnityEngine;

namespace InControl
{
	// Starts the first time it is touched (or when an InControlManager is enabled): from then on it updates on
	// each Engine.EarlyUpdate: device managers, then devices, then the active device (the attached device with
	// the newest input; InputDevice.Null until one has had input or asked for activation), then the action sets.
	// Engine.Reset clears it.
	public static class InputManager
	{
		static readonly List<InputDevice> devices = new List<InputDevice>();
		static readonly List<InputDeviceManager> deviceManagers = new List<InputDeviceManager>();
		static readonly List<PlayerActionSet> playerActionSets = new List<PlayerActionSet>();
		static readonly HashSet<Type> hiddenProfiles = new HashSet<Type>();
		static InputDevice activeDevice = InputDevice.Null;

		static InputManager()
		{
			Devices = new ReadOnlyCollection<InputDevice>( devices );
			Engine.EarlyUpdate += Update;
			Engine.Resetting += Reset;
		}

		public static InputDevice ActiveDevice
		{
			get { return activeDevice ?? InputDevice.Null; }
		}

		public static ReadOnlyCollection<InputDevice> Devices { get; private set; }

		internal static ulong CurrentTick { get; private set; }

		// InControlManager calls it; touching the class is what starts it. It enables the platform device managers:
		// the PS4 one is the game's own class (InControl.PS4InputDeviceManager), found by name.
		internal static void Enable()
		{
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				var type = assembly.GetType( "InControl.PS4InputDeviceManager" );
				if (type != null)
				{
					type.GetMethod( "Enable", BindingFlags.Static | BindingFlags.NonPublic ).Invoke( null, null );
					return;
				}
			}
		}

		// A plain UnityInputDevice whose profile is hidden is not attached (the engine's own joystick
		// detection would not make it); devices of their own class made by a device manager are.
		public static void AttachDevice( InputDevice inputDevice )
		{
			if (inputDevice == null || devices.Contains( inputDevice ))
			{
				return;
			}
			var unityDevice = inputDevice as UnityInputDevice;
			if (unityDevice != null && unityDevice.GetType() == typeof(UnityInputDevice) &&
			    hiddenProfiles.Contains( unityDevice.Profile.GetType() ))
			{
				return;
			}
			devices.Add( inputDevice );
			inputDevice.IsAttached = true;
		}

		public static void DetachDevice( InputDevice inputDevice )
		{
			if (inputDevice == null || !devices.Remove( inputDevice ))
			{
				return;
			}
			inputDevice.IsAttached = false;
			if (activeDevice == inputDevice)
			{
				activeDevice = InputDevice.Null;
			}
		}

		public static void HideDevicesWithProfile( Type type )
		{
			hiddenProfiles.Add( type );
		}

		public static void AddDeviceManager<T>() where T : InputDeviceManager, new()
		{
			foreach (var manager in deviceManagers)
			{
				if (manager.GetType() == typeof(T))
				{
					return;
				}
			}
			AddDeviceManager( new T() );
		}

		public static void AddDeviceManager( InputDeviceManager inputDeviceManager )
		{
			if (inputDeviceManager != null && !deviceManagers.Contains( inputDeviceManager ))
			{
				deviceManagers.Add( inputDeviceManager );
			}
		}

		// A keyboard key (not a mouse or joystick button) is held.
		public static bool AnyKeyIsPressed
		{
			get
			{
				foreach (KeyCode keyCode in Enum.GetValues( typeof(KeyCode) ))
				{
					var name = keyCode.ToString();
					if (keyCode != KeyCode.None && !name.StartsWith( "Mouse" ) && !name.StartsWith( "Joystick" ) &&
					    Input.GetKey( keyCode ))
					{
						return true;
					}
				}
				return false;
			}
		}

		internal static void AttachPlayerActionSet( PlayerActionSet playerActionSet )
		{
			if (!playerActionSets.Contains( playerActionSet ))
			{
				playerActionSets.Add( playerActionSet );
			}
		}

		internal static void DetachPlayerActionSet( PlayerActionSet playerActionSet )
		{
			playerActionSets.Remove( playerActionSet );
		}

		static void Update()
		{
			CurrentTick++;
			var tick = CurrentTick;
			var deltaTime = Time.unscaledDeltaTime;

			foreach (var manager in deviceManagers.ToArray())
			{
				manager.Update( tick, deltaTime );
			}

			foreach (var device in devices.ToArray())
			{
				device.Update( tick, deltaTime );
			}

			var newest = activeDevice != null && activeDevice.IsAttached ? activeDevice : InputDevice.Null;
			foreach (var device in devices)
			{
				if (device.LastChangeTick > newest.LastChangeTick)
				{
					newest = device;
				}
			}
			activeDevice = newest;

			foreach (var playerActionSet in playerActionSets.ToArray())
			{
				playerActionSet.Update( tick, deltaTime );
			}
		}

		static void Reset()
		{
			foreach (var device in devices)
			{
				device.IsAttached = false;
			}
			devices.Clear();
			deviceManagers.Clear();
			playerActionSets.Clear();
			hiddenProfiles.Clear();
			activeDevice = InputDevice.Null;
			InputDevice.Null.ResetState();
			CurrentTick = 0;
		}
	}
}
