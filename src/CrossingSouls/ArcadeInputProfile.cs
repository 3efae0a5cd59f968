/*
 * Extends the base input profile with an Interact action and three option actions for arcade
 * screens. It creates the actions first, then adds default gamepad and keyboard bindings on top of
 * whatever the base methods bind.
 */
using InControl;
using UnityEngine;

namespace CrossingSouls
{
    public class ArcadeInputProfile : InputProfile
    {
        public PlayerAction Interact;
        public PlayerAction Option1;
        public PlayerAction Option2;
        public PlayerAction Option3;
    
        public ArcadeInputProfile(InControlInputModule inputControlInputModule, string keyboardLayout) : base(inputControlInputModule, keyboardLayout)
        {
            Interact = CreatePlayerAction("Interact");
            Option1 = CreatePlayerAction("Option1");
            Option2 = CreatePlayerAction("Option2");
            Option3 = CreatePlayerAction("Option3");
            
            // The actions must exist before these calls, because both overrides add bindings to
            // them.
            ConfigureGamePad();
            ConfigureKeyBoard();
        }
        
        protected override void ConfigureKeyBoard()
        {
            base.ConfigureKeyBoard();

            Interact.AddDefaultBinding(Key.Space);
            Interact.AddDefaultBinding(Key.Return);
            Option1.AddDefaultBinding(Key.S);
            Option2.AddDefaultBinding(Key.D);
            // Z on AZERTY sits where W sits on QWERTY, so Option3 keeps the same physical key.
            Option3.AddDefaultBinding(_keyboardLayout == AZERTY ? Key.Z : Key.W);
        }

        protected override void ConfigureGamePad()
        {
            base.ConfigureGamePad();

            // With the swap setting on, Interact moves to Action2 and shares that button with
            // Option2; otherwise it shares Action1 with Option1.
            if (SettingsController.ShouldSwapAcceptAndCancelButtons())
            {
                Interact.AddDefaultBinding(InputControlType.Action2);
            }
            else
            {
                Interact.AddDefaultBinding(InputControlType.Action1);
            }
            Option1.AddDefaultBinding(InputControlType.Action1);
            Option2.AddDefaultBinding(InputControlType.Action2);
            Option3.AddDefaultBinding(InputControlType.Action4);
        }
    }
}
