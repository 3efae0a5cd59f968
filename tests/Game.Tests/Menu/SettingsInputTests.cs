/*
 * Checks the round trip between Config.cfg in DataPath and the running game. Tests write or read
 * the file with XmlSerializer over Settings, boot the game, and assert on localisation, the
 * BrightnessContrastGamma component, screen mode, audio mixer parameters and input profiles.
 * SettingsController setters are expected both to apply their value at once and to rewrite the
 * file, which ReadConfig reads back. Device tests attach InControl devices, set control values and
 * run frames, so InputProfileController picks the last-used device and applies its cursor, mouse
 * and rumble rules.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Colorful;
using CrossingSouls;
using CrossingSouls.Audio;
using InControl;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Menu
{
    /// <summary>Settings kept in Config.cfg and the input profiles and devices they and the states drive.</summary>
    public class SettingsInputTests : EngineTest
    {
        /// <summary>
        /// Deserializes whatever the game last wrote. It throws if the file is missing or its XML
        /// doesn't match Settings.
        /// </summary>
        Settings ReadConfig()
        {
            using (var r = File.OpenText(Path.Combine(DataPath, "Config.cfg")))
                return (Settings)new XmlSerializer(typeof(Settings)).Deserialize(r);
        }

        [Fact]
        public void SavedSettingsReachWhatTheySetAtBootAndChangesAreSaved()
        {
            var saved = new Settings { ScreenMode = Settings.ScreenModeEnum.Windowed, Brightness = 30, Contrast = -20,
                                       MusicVolume = 10, SfxVolume = 100, CutsceneVolume = 0, Language = "es", KeyboardLayout = "AZERTY" };
            // The file is written before boot, so the game loads these values instead of writing
            // defaults.
            using (var w = File.CreateText(Path.Combine(DataPath, "Config.cfg")))
                new XmlSerializer(typeof(Settings)).Serialize(w, saved);

            BootToMainMenu();
            Assert.Equal("es", Localization.Language);
            var bcg = GameManager.Instance.GetComponentInChildren<BrightnessContrastGamma>();
            Assert.Equal(30f, bcg.Brightness);
            Assert.Equal(-20f, bcg.Contrast);
            Assert.False(Screen.fullScreen);
            // The expected mixer levels pair volume settings with decibels: 10 gives -20, 100
            // gives 0 and 0 gives -80, each checked to three decimal places.
            Assert.Equal(-20f, AudioJobs.AudioTests.Param("_masterBackground", "BackgroundVolume"), 3);
            Assert.Equal(0f, AudioJobs.AudioTests.Param("_masterSFX", "SFXVolume"), 3);
            Assert.Equal(-80f, AudioJobs.AudioTests.Param("_moviesMixer", "MoviesVolume"), 3);
            // Z moves Up only under AZERTY, so this press proves the saved keyboard layout was
            // applied to the menu profile.
            Engine.SetKey(KeyCode.Z, true); // AZERTY: Z is up
            Engine.Frame();
            Assert.True(GameManager.InputDeviceController.MenuInputProfile.Up.IsPressed);
            Engine.SetKey(KeyCode.Z, false);

            // Each setter applies its value and writes the file.
            var settings = GameManager.SettingsController;
            string heard = null;
            SettingsController.OnLanguageChangeDelegate hear = l => heard = l;
            // The handler is attached only around the Language setter, so heard records that one
            // change and is detached even if the setter throws.
            SettingsController.OnLanguageChange += hear;
            try { settings.Language = "fr"; }
            finally { SettingsController.OnLanguageChange -= hear; }
            settings.MusicVolume = 100;
            settings.Brightness = 5;
            settings.ScreenMode = Settings.ScreenModeEnum.Fullscreen;
            Assert.Equal("fr", heard);
            Assert.Equal("fr", Localization.Language);
            Assert.Equal(0f, AudioJobs.AudioTests.Param("_masterBackground", "BackgroundVolume"), 3);
            Assert.Equal(5f, bcg.Brightness);
            Assert.True(Screen.fullScreen);
            // The file is read back after all four setters, so every one of them must have written
            // it.
            var file = ReadConfig();
            Assert.Equal("fr", file.Language);
            Assert.Equal(100, file.MusicVolume);
            Assert.Equal(5, file.Brightness);
            Assert.Equal(Settings.ScreenModeEnum.Fullscreen, file.ScreenMode);
        }

        [Fact]
        public void FirstRunWritesTheDefaults()
        {
            BootToMainMenu();
            var file = ReadConfig();
            Assert.Equal("en", file.Language);
            Assert.Equal("QWERTY", file.KeyboardLayout);
            // With no prior file, the default screen mode is fullscreen.
            Assert.True(Screen.fullScreen);
        }

        [Fact]
        public void KeyboardLayoutChangeReachesTheProfileInUse()
        {
            BootToMainMenu();
            GameManager.SettingsController.KeyboardLayout = "AZERTY";
            Assert.Equal("AZERTY", ReadConfig().KeyboardLayout);
            var menu = GameManager.InputDeviceController.MenuInputProfile;
            Engine.SetKey(KeyCode.W, true);
            Engine.Frame();
            // After switching to AZERTY, W no longer moves Up, while Z does.
            Assert.False(menu.Up.IsPressed);
            Engine.SetKey(KeyCode.W, false);
            Engine.SetKey(KeyCode.Z, true);
            Engine.Frame();
            Assert.True(menu.Up.IsPressed);
            Engine.SetKey(KeyCode.Z, false);
            Engine.Frame();
            // The new set still reports the device in use.
            var pad = new InputDevice("Pad") { DeviceStyle = InputDeviceStyle.XboxOne };
            // A pad is attached after the layout change. Pressing DPadDown on it must still switch
            // the device type to Xbox.
            InputManager.AttachDevice(pad);
            pad.SetControlValue(InputControlType.DPadDown, 1f);
            Engine.Frame();
            Assert.Equal(InputProfileController.DeviceTypeEnum.Xbox, GameManager.InputDeviceController.DeviceType);
        }

        [Fact]
        public void TheLastInputPicksTheDeviceAndPadsRumbleOnlyWhenAllowed()
        {
            BootToMainMenu();
            var seen = new List<InputProfileController.DeviceTypeEnum>();
            System.Action<InputProfileController.DeviceTypeEnum> record = d => seen.Add(d);
            InputProfileController.OnActiveDeviceChanged += record;
            try
            {
                var input = GameManager.InputDeviceController;
                var pad = new InputDevice("Pad") { DeviceStyle = InputDeviceStyle.PlayStation4 };
                InputManager.AttachDevice(pad);
                // Press and then release in separate frames. The device type stays PlayStation
                // after the release.
                pad.SetControlValue(InputControlType.DPadDown, 1f);
                Engine.Frame();
                pad.SetControlValue(InputControlType.DPadDown, 0f);
                Engine.Frame();
                Assert.Equal(InputProfileController.DeviceTypeEnum.PlayStation, input.DeviceType);
                Assert.False(Cursor.visible);
                // While a pad is the last input, the cursor is hidden and the input module ignores
                // the mouse.
                Assert.False(GameManager.IncontrolInputModule.allowMouseInput);

                input.Vibrate(InputProfileController.Low);
                Engine.Frame();
                Assert.Equal(0.4f, pad.LeftMotorSpeed);
                Engine.Frames(20); // 0.2 s unscaled
                // A Low rumble sets the left motor to 0.4, and it has stopped after 20 frames.
                Assert.Equal(0f, pad.LeftMotorSpeed);
                GameManager.SettingsController.Vibration = false;
                // With the Vibration setting off, the same request leaves the motor at 0.
                input.Vibrate(InputProfileController.Low);
                Engine.Frame();
                Assert.Equal(0f, pad.LeftMotorSpeed);

                Press(KeyCode.DownArrow);
                Assert.Equal(InputProfileController.DeviceTypeEnum.KeyboardMouse, input.DeviceType);
                Assert.True(Cursor.visible);
                Assert.True(GameManager.IncontrolInputModule.allowMouseInput);
                GameManager.SettingsController.Vibration = true;
                input.Vibrate(InputProfileController.Low); // no pad in use: no rumble
                Engine.Frame();
                Assert.Equal(0f, pad.LeftMotorSpeed);
            }
            finally { InputProfileController.OnActiveDeviceChanged -= record; }
            // Exactly two changes are broadcast, PlayStation then KeyboardMouse. Releasing the pad
            // or re-enabling vibration sends none.
            Assert.Equal(new[] { InputProfileController.DeviceTypeEnum.PlayStation, InputProfileController.DeviceTypeEnum.KeyboardMouse }, seen);
        }

        [Fact]
        public void InPlayTheRightStickIsMiddleMouseOrAltWithTheMoveKeys()
        {
            BootToMainMenu();
            NewGameToPlaying();
            var player = GameManager.InputDeviceController.PlayerInputProfile;
            Engine.SetKey(KeyCode.D, true);
            Engine.Frame();
            // D alone leaves RightStick.X at 0. Holding the middle mouse button (button 2) or
            // LeftAlt with D turns it into a right-stick value above 0.5.
            Assert.Equal(0f, player.RightStick.X); // D alone moves
            Engine.SetMouseButton(2, true);
            Engine.Frame();
            Assert.True(player.RightStick.X > 0.5f);
            Engine.SetMouseButton(2, false);
            Engine.SetKey(KeyCode.LeftAlt, true);
            Engine.Frame();
            Assert.True(player.RightStick.X > 0.5f);
            Engine.SetKey(KeyCode.LeftAlt, false);
            Engine.SetKey(KeyCode.D, false);
        }

        [Fact]
        public void InputCheckerRumblesThePadOnTheMenuAccept()
        {
            BootToMainMenu();
            // The checker is added after boot, so it is running in the main menu.
            new GameObject("InputChecker").AddComponent<InputChecker>();
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null); // Accept submits nothing
            var pad = new InputDevice("Pad") { DeviceStyle = InputDeviceStyle.XboxOne };
            InputManager.AttachDevice(pad);
            pad.SetControlValue(InputControlType.Action1, 1f);
            Engine.Frame();
            Engine.Frame();
            // Two frames after Action1 on the Xbox-style pad, the left motor is at full speed.
            Assert.Equal(1f, pad.LeftMotorSpeed);
        }
    }
}
