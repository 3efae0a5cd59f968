/*
 * Checkpoint object whose prompt reads Save. Using it opens a bubble conversation, provided none
 * is already running. The Lua variable "Character" receives the active character's name, and the
 * conversation is chosen by that character's realm: a Duat character gets OnUseDuatCharacter and a
 * living one gets OnUseLivingCharacter.
 */
using CrossingSouls.HUD.Notifications;
using PixelCrushers.DialogueSystem;
using VoxelBusters.RuntimeSerialization;

namespace CrossingSouls
{
    [RuntimeSerializable(false)]
    public class InteractiveObjectCheckPoint : InteractiveObject
    {
        public const string OnUseDuatCharacter = "Misc/CharacterDuatCantDoIt";
        public const string OnUseLivingCharacter = "Misc/CheckPoint";

        protected override void Awake()
        {
            base.Awake();
            // Set after base.Awake, so it replaces whatever action text was set in the inspector.
            _actionText = ActionText.Save;
        }

        #region Interactive methods
        public override void OnUse()
        {
            base.OnUse();

            if (!DialogueManager.IsConversationActive)
            {
                DialogueManager.Instance.GetComponent<DialogueSelector>().Select(DialogueSelector.DialogueUIType.Bubble);
                DialogueLua.SetVariable("Character", Singleton<Player.PlayerManager>.Instance.ActiveCharacter.CharacterName.ToString());
                string conversation = Player.PlayerManager.IsActiveCharacterFromDuat() ? OnUseDuatCharacter : OnUseLivingCharacter;
                // The player's interactive area is the actor and this object's area is the
                // conversant.
                DialogueManager.StartConversation(conversation, Singleton<Player.PlayerManager>.Instance.ActiveCharacter.Parent.InteractiveArea.transform, _interactiveArea.transform);
            }
        }
        #endregion
    }
}
