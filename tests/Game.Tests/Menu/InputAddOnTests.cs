using CrossingSouls;
using InControl;
using UnityEngine;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Menu
{
    /// <summary>The game's own files of the input add-on: the PS4 pad manager and the key-combo rebinding listener.</summary>
    public class InputAddOnTests : EngineTest
    {
        [Fact]
        public void OnPS4ThePadManagerReplacesTheEnginesPlayStationPads()
        {
            Engine.Platform = RuntimePlatform.PS4;
            BootToMainMenu(); // the InControl manager starts the input manager, which enables the PS4 device manager
            var dualShock = new UnityInputDevice(new PlayStation4Profile(), 1, "Wireless Controller");
            InputManager.AttachDevice(dualShock);
            Engine.Frames(2);
            Assert.DoesNotContain(dualShock, InputManager.Devices);
            // Its own pad never reports a connection: nothing is attached in its place.
            Assert.Empty(InputManager.Devices);
            Assert.Equal(InputDevice.Null, InputManager.ActiveDevice);
        }

        [Fact]
        public void ListeningTakesTheNextKeyComboOnlyAfterAllKeysAreUpAndOnceItIsReleased()
        {
            BootToMainMenu();
            var accept = GameManager.InputDeviceController.MenuInputProfile.Accept;
            Engine.SetKey(KeyCode.Q, true); // held when listening starts: not taken
            accept.ListenForBinding();
            Engine.Frames(3);
            Engine.SetKey(KeyCode.Q, false);
            Engine.Frame();
            Assert.True(accept.IsListeningForBinding);

            Engine.SetKey(KeyCode.LeftShift, true); // a modifier alone is no combo
            Engine.Frame();
            Engine.SetKey(KeyCode.E, true);
            Engine.Frames(2);
            Assert.True(accept.IsListeningForBinding);
            Engine.SetKey(KeyCode.LeftShift, false);
            Engine.Frame();
            Assert.False(accept.IsListeningForBinding);
            Engine.SetKey(KeyCode.E, false);
            Engine.Frame();

            // The new combo submits in the menu (New Game starts); its key alone does not.
            Engine.SetKey(KeyCode.E, true);
            Engine.Frame();
            Assert.Equal(GameManager.States.MainMenu, GameManager.State);
            Engine.SetKey(KeyCode.LeftShift, true);
            Engine.Frame();
            Assert.NotEqual(GameManager.States.MainMenu, GameManager.State);
        }
    }
}
