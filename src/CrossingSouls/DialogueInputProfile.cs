/*
 * Gives dialogue screens a Continue action and an AcceptOption action bound to the same keys and
 * buttons, plus D-pad directions. SetBindingToDialogueResponse and RestoreBindingsToNormal switch
 * the UI input module's SubmitAction between the two.
 */
using InControl;

namespace CrossingSouls
{
    public class DialogueInputProfile : InputProfile
    {
        public PlayerAction Continue;
        public PlayerAction AcceptOption;
        public DialogueInputProfile(InControlInputModule inputControlInputModule, string keyboardLayout) : base(inputControlInputModule, keyboardLayout)
        {
            Continue = CreatePlayerAction("Continue");
            AcceptOption = CreatePlayerAction("Create Option");
            
            ConfigureGamePad();
            ConfigureKeyBoard();
        }

        protected override void ConfigureKeyBoard()
        {
            // Unlike the arcade profile, these bindings are added before the base keyboard
            // bindings.
            Continue.AddDefaultBinding(Key.Space);
            AcceptOption.AddDefaultBinding(Key.Space);
            
            base.ConfigureKeyBoard();
        }
    
        protected override void ConfigureGamePad()
        {
            // The D-pad goes onto the inherited direction actions, alongside whatever the base
            // gamepad method adds.
            Up.AddDefaultBinding(InputControlType.DPadUp);
            Right.AddDefaultBinding(InputControlType.DPadRight);
            Down.AddDefaultBinding(InputControlType.DPadDown);
            Left.AddDefaultBinding(InputControlType.DPadLeft);

            // Both actions follow the accept/cancel swap setting together, so they share one face
            // button.
            if (SettingsController.ShouldSwapAcceptAndCancelButtons())
            {
                Continue.AddDefaultBinding(InputControlType.Action2);
                AcceptOption.AddDefaultBinding(InputControlType.Action2);
            }
            else
            {
                Continue.AddDefaultBinding(InputControlType.Action1);
                AcceptOption.AddDefaultBinding(InputControlType.Action1);
            }
            
            base.ConfigureGamePad();
        }

        public void SetBindingToDialogueResponse()
        {
            // Both actions carry the same bindings, so the physical button does not change; only
            // the action object the module polls for submit does.
            _inputControlInputModule.SubmitAction = AcceptOption;
        }
        
        public void RestoreBindingsToNormal()
        {
            _inputControlInputModule.SubmitAction = Continue;
        }
    }
}
