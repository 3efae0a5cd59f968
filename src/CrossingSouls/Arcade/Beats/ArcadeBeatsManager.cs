/*
 * Runs the beat-em-up arcade variant, which swaps every available character's animation component
 * for an arcade version and swaps it back when play leaves the arcade. The manager is kept across
 * scene loads, so each loaded scene is checked. A scene whose name contains "arcade" keeps the
 * manager and has its HUD references found again if they were lost. Any other scene restores the
 * normal animations and destroys the manager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using CrossingSouls.Player;

namespace CrossingSouls.Arcade.Beats
{
    public class ArcadeBeatsManager : ArcadeManager
    {
        protected override void Awake()
        {
            base.Awake();

            // Keeping the object alive lets OnSceneLoaded run for the next scene, which is where
            // the characters are restored and the manager removes itself.
            DontDestroyOnLoad(gameObject);
        }

        protected override void Start()
        {
            // The base Start is not called, so this line and the next one repeat its work with a
            // different last countdown key.
            countDownSteps = new string[] { "READY", "STEADY", "FIGHT!!!" };
            State = States.StartSequence;
        }

        protected override void Update()
        {
            // StartSequence is still the state here only while a starting cutscene is playing,
            // because without one the base setter moves to Tutorial at once. The swap then runs on
            // the first frame, and Tutorial is forced without waiting for the cutscene to end.
            if (State == States.StartSequence)
            {
                // Both the living and the Duat character lists are converted so a switch between
                // them stays in arcade form.
                TurnPlayerIntoArcade(PlayerManager.Instance.LivingCharacters.AvailableCharacters);
                TurnPlayerIntoArcade(PlayerManager.Instance.DuatCharacters.AvailableCharacters);
                State = States.Tutorial;
            }
        }

        protected override void OnSceneLoaded(Scene newScene, LoadSceneMode mode)
        {
            // Contains is case-sensitive, so only scene names with lowercase "arcade" keep the
            // manager.
            if (!newScene.name.Contains("arcade"))
            {
                ResetPlayerIntoRPG(PlayerManager.Instance.LivingCharacters.AvailableCharacters);
                ResetPlayerIntoRPG(PlayerManager.Instance.DuatCharacters.AvailableCharacters);

                Destroy(gameObject);
            }
            else
            {
                // Checked against null because references to objects from an unloaded scene
                // compare equal to null in Unity. The HUD is then searched for children named
                // Tutorial, CountDown and GameOver.
                if (tutorial == null)
                {
                    RectTransform hud = GameObject.FindGameObjectWithTag("HUD").GetComponent<RectTransform>();
                    tutorial = hud.Find("Tutorial").GetComponent<RectTransform>();
                    countDown = hud.Find("CountDown").GetComponent<Text>();
                    gameOver = hud.Find("GameOver").GetComponent<Text>();
                }
            }
        }

        protected void TurnPlayerIntoArcade(List<CharacterManager> characters) 
        {
            for (int i = 0; i < characters.Count; i++)
            {
                CharacterManager character = characters[i];
                // Starts with the current animation component, so a character whose name matches
                // none of the cases keeps it and only has it initialized again.
                CharacterAnimation anim = character.gameObject.GetComponent<CharacterAnimation>();
                switch (character.CharacterName)
                {
                    case CharacterNames.BigJoe:
                        anim = character.gameObject.AddComponent<ArcadeBeatsBigJoeAnimation>();
                        // Destroy takes effect at the end of the frame, so the old and new
                        // components exist together until then.
                        Destroy(character.gameObject.GetComponent<BigJoeAnimation>());
                        break;
                    case CharacterNames.Charlie:
                        anim = character.gameObject.AddComponent<ArcadeBeatsCharlieAnimation>();
                        Destroy(character.gameObject.GetComponent<CharlieAnimation>());
                        break;
                    case CharacterNames.Chris:
                        anim = character.gameObject.AddComponent<ArcadeBeatsChrisAnimation>();
                        Destroy(character.gameObject.GetComponent<ChrisAnimation>());
                        break;
                    case CharacterNames.Matt:
                        anim = character.gameObject.AddComponent<ArcadeBeatsMathAnimation>();
                        Destroy(character.gameObject.GetComponent<MathAnimation>());
                        break;
                }

                // The new component is initialized on the same frame it is added.
                anim.Init();
            }
        }
        protected void ResetPlayerIntoRPG(List<CharacterManager> characters)
        {
            for (int i = 0; i < characters.Count; i++)
            {
                CharacterManager character = characters[i];
                // Mirrors TurnPlayerIntoArcade in reverse, adding each character's normal
                // animation component and destroying its arcade one.
                CharacterAnimation anim = character.gameObject.GetComponent<CharacterAnimation>();
                switch (character.CharacterName)
                {
                    case CharacterNames.BigJoe:
                        anim = character.gameObject.AddComponent<BigJoeAnimation>();
                        Destroy(character.gameObject.GetComponent<ArcadeBeatsBigJoeAnimation>());
                        break;
                    case CharacterNames.Charlie:
                        anim = character.gameObject.AddComponent<CharlieAnimation>();
                        Destroy(character.gameObject.GetComponent<ArcadeBeatsCharlieAnimation>());
                        break;
                    case CharacterNames.Chris:
                        anim = character.gameObject.AddComponent<ChrisAnimation>();
                        Destroy(character.gameObject.GetComponent<ArcadeBeatsChrisAnimation>());
                        break;
                    case CharacterNames.Matt:
                        anim = character.gameObject.AddComponent<MathAnimation>();
                        Destroy(character.gameObject.GetComponent<ArcadeBeatsMathAnimation>());
                        break;
                }

                anim.Init();
            }
        }
    }
}
