/*
 * A cutscene event that unlocks a character in a realm, passing both enum names to PlayerManager
 * as strings.
 */
using UnityEngine;
using CrossingSouls.Player;

namespace CinemaDirector
{
    [CutsceneItem("CrossingSouls/Player", "Add Character", CutsceneItemGenre.GlobalItem)]
    public class AddCharacter : CinemaGlobalEvent
    {
        public CharacterNames character;
        public Realms realm;

        public override void Trigger()
        {
            // Runs only during real playback, so previewing the cutscene in the editor unlocks
            // nothing.
            if (this.Cutscene.State == Cutscene.CutsceneState.Playing && Application.isPlaying)
            {
                PlayerManager.Instance.AddAvailableCharacter(realm.ToString(), character.ToString());
            }
        }
    }
}
