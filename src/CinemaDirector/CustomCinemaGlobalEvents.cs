/*
 * Defines cutscene global events that act on the game's player, characters and HUD through
 * PlayerManager, HUDController and GUIController when the timeline fires them. Each Trigger does
 * nothing unless its cutscene is in the Playing state. Most of them also return when the
 * application is not in play mode. MovePlayerTo also implements the revert interface: CacheState
 * takes a snapshot of the player's position, and the two revert-mode properties give the modes
 * used to restore it.
 */
using CrossingSouls;
using UnityEngine;

using CrossingSouls.Entity;
using CrossingSouls.HUD;
using CrossingSouls.Player;
using CrossingSouls.Quest;
using CrossingSouls.GUI;
using CinemaDirector;
using PixelCrushers.DialogueSystem;


namespace CinemaDirector
{
    /// <summary>
    /// Moves both player and camera in one call. Unlike most events here, it checks only the
    /// cutscene state and not play mode.
    /// </summary>
    public class MovePlayerAndCameraTo : CinemaGlobalEvent
    {
        public Vector2 position;
        public int level;

        public override void Trigger()
        {
            if (this.Cutscene.State != Cutscene.CutsceneState.Playing)
                return;

            CrossingSouls.Player.PlayerManager.MovePlayerAndCameraTo(position, level);
        }
    }

    [CutsceneItem("CrossingSouls/Player", "Move Player To", CutsceneItemGenre.GlobalItem)]
    public class MovePlayerTo : CinemaGlobalEvent, Helpers.IRevertable
    {
        [Header("Behaviour")]
        public Realms realmPlayer;
        public Transform moveTo = null;
        public ViewingDirections direction;
        public int level = 0;

        [Header("Revert Mode")]
        public RevertMode editorRevertMode;
        /// <summary>
        /// Defaults to Finalize at runtime, while editorRevertMode keeps the enum's zero value
        /// unless it is set in the inspector.
        /// </summary>
        public RevertMode runtimeRevertMode = RevertMode.Finalize;

        public override void Trigger()
        {
            if (this.Cutscene.State != Cutscene.CutsceneState.Playing) return;
            if (!Application.isPlaying) return;

            // Realms.Living selects the living party; every other realm value falls back to the
            // Duat party.
            RealmPlayer player = this.realmPlayer == Realms.Living ?
                                                    PlayerManager.Instance.LivingCharacters :
                                                    PlayerManager.Instance.DuatCharacters;

            if (player != null)
            {
                // Moves the player through its rigidbody wrapper, passing the level along, then
                // sets the facing direction.
                player.CSRigidbody.TraslateTo(moveTo.position, level);
                player.SetLastViewDirection(direction);
            }
        }

        /// <summary>
        /// Returns an empty array only when the cutscene is not playing and the application is also
        /// not in play mode. Otherwise it records the selected party's current transform position
        /// under the name "position".
        /// </summary>
        public Helpers.RevertInfo[] CacheState()
        {
            if (this.Cutscene.State != Cutscene.CutsceneState.Playing && !Application.isPlaying)
                return new Helpers.RevertInfo[0];

            RealmPlayer player = this.realmPlayer == Realms.Living ?
                                                    PlayerManager.Instance.LivingCharacters :
                                                    PlayerManager.Instance.DuatCharacters;

            return new Helpers.RevertInfo[] {
                new Helpers.RevertInfo(this, player.transform, "position", player.transform.position)
            };
        }

        public RevertMode EditorRevertMode
        {
            get { return editorRevertMode; }
            set { editorRevertMode = value; }
        }
        public RevertMode RuntimeRevertMode
        {
            get { return runtimeRevertMode; }
            set { runtimeRevertMode = value; }
        }
    }

    [CutsceneItem("CrossingSouls/Player", "Set Character Behaviour", CutsceneItemGenre.GlobalItem)]
    public class SetCharacterBehaviour : CinemaGlobalEvent
    {
        //REALM ////////////////
        public CharacterNames characterName;
        public Realms realm;

        [Header("Character")]
        public RuntimeAnimatorController animator;
        public float speed;
        public bool canAttack;
        public bool canSpecial;
        public bool canEvade;

        [Header("DPAD")]
        public bool showDPAD;

        [Header("Players HUD")]
        public bool showPlayersHUD;

        public override void Trigger()
        {
            if (this.Cutscene.State != Cutscene.CutsceneState.Playing) return;

            // Overwrites the character's animator controller, ability flags and movement speed
            // with the inspector values every time, so a blank animator field clears the
            // controller.
            CharacterManager cm = CrossingSouls.Player.PlayerManager.GetCharacterManager(realm, characterName);
            cm.CharacterAnimation.Animator.runtimeAnimatorController = animator;
            cm.canSpecialMove = this.canSpecial;
            cm.canAttack = this.canAttack;
            cm.canEvade = this.canEvade;
            cm.CharacterController.movementSpeed = this.speed;
            // The two HUD flags are global rather than per character, so they apply whichever
            // character is chosen.
            GUIController.Dpad.CanShowHUD = this.showDPAD;
            HUDController.PlayersHUD.canShowHUD = this.showPlayersHUD;
        }
    }

    [CutsceneItem("CrossingSouls/Player", "Toggle Player", CutsceneItemGenre.GlobalItem)]
    public class TogglePlayer : CinemaGlobalEvent
    {
        public bool active;

        public override void Trigger()
        {
            if (this.Cutscene.State != Cutscene.CutsceneState.Playing) return;

            PlayerManager.SetActive(active);
        }
    }

    [CutsceneItem("CrossingSouls/Player", "Has Duat Stone", CutsceneItemGenre.GlobalItem)]
    public class HasDuatStone : CinemaGlobalEvent
    {
        public bool hasDuatStone = false;

        public override void Trigger()
        {
            if (this.Cutscene.State != Cutscene.CutsceneState.Playing || !Application.isPlaying) return;

            PlayerManager.Instance.HasDuatStone = this.hasDuatStone;
        }
    }

    [CutsceneItem("CrossingSouls/Player", "Can Switch Character", CutsceneItemGenre.GlobalItem)]
    public class CanSwitchCharacter : CinemaGlobalEvent
    {
        public Realms realm;
        public bool canSwitch;

        public override void Trigger()
        {
            if (!Application.isPlaying || this.Cutscene.State != Cutscene.CutsceneState.Playing)
                return;

            PlayerManager pm = PlayerManager.Instance;

            // Living changes CanSwitchLivings; any other realm changes CanSwitchDuats.
            if (realm == Realms.Living)
                pm.CanSwitchLivings = canSwitch;
            else
                pm.CanSwitchDuats = canSwitch;

            // The players HUD is repainted afterwards so it shows the new switch permission.
            HUDController.PlayersHUD.Repaint(pm);
        }
    }

    [CutsceneItem("CrossingSouls/Player", "Remove Character", CutsceneItemGenre.GlobalItem)]
    public class RemoveCharacter : CinemaGlobalEvent
    {
        public CharacterNames character;
        public Realms realm;

        public override void Trigger()
        {
            if (!Application.isPlaying || this.Cutscene.State != Cutscene.CutsceneState.Playing)
                return;

            // Realm and character are passed as their enum member names, for example Realms.Living
            // becomes "Living".
            PlayerManager.Instance.RemoveAvailableCharacter(realm.ToString(), character.ToString());
        }
    }

    [CutsceneItem("CrossingSouls/Player", "Change Character", CutsceneItemGenre.GlobalItem)]
    public class ChangeCharacter : CinemaGlobalEvent
    {
        public CharacterNames character;
        public Realms realm;

        public override void Trigger()
        {
            if (!Application.isPlaying || this.Cutscene.State != Cutscene.CutsceneState.Playing)
                return;

            PlayerManager.Instance.SelectCharacter(realm, character);
        }

        /// <summary>
        /// Overridden to do nothing when the cutscene stops.
        /// </summary>
        public override void Stop() { }
    }

    [CutsceneItem("CrossingSouls/Player", "Toogle UIs", CutsceneItemGenre.GlobalItem)]
    public class ToogleUIs : CinemaGlobalEvent
    {
        public bool showPlayerHUD;
        public bool showDpad;
        public override void Trigger()
        {
            if (!Application.isPlaying || this.Cutscene.State != Cutscene.CutsceneState.Playing)
                return;

            HUDController.PlayersHUD.canShowHUD = showPlayerHUD;
            GUIController.Dpad.CanShowHUD = showDpad;
        }
    }

    [CutsceneItem("CrossingSouls/Player", "Change Material", CutsceneItemGenre.GlobalItem)]
    public class ChangeMaterial : CinemaGlobalEvent
    {
        public bool Duat;

        public override void Trigger()
        {
            if (!Application.isPlaying || this.Cutscene.State != Cutscene.CutsceneState.Playing)
                return;

            // Finds the active character's child named "Sprite" and sets the shader float IsDuat
            // to 1 or 0. Renderer.material gives that renderer its own material instance, so other
            // sprites sharing the material are not changed.
            PlayerManager.Instance.ActiveCharacter.transform.FindChild("Sprite").GetComponent<SpriteRenderer>().material.SetFloat("IsDuat", Duat ? 1 : 0);
        }
    }
}
