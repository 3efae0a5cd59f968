/*
 * Starts a cutscene when the scene starts, or when a living-realm player's interactive area enters
 * this 2D trigger, and restores game state when the cutscene finishes. Play moves the game into
 * the in-game cutscene state and runs the start hook of the cutscene's CutsceneCrossingSouls
 * component. It then hides the player two frames later and plays the timeline, optionally behind a
 * fade. FadeOutHandler, subscribed to the cutscene's finished event, shows the player again and
 * switches to the configured end state. hasTriggered is written and read through the runtime
 * serialization methods, so a play-once trigger stays spent across saves.
 */
using UnityEngine;
using System.Collections;
using VoxelBusters.RuntimeSerialization;
using PixelCrushers.DialogueSystem;
using CrossingSouls.Quest;
using CinemaDirector;
using CrossingSouls.Player;

namespace CinemaDirector
{
    [RequireComponent(typeof(BoxCollider2D), typeof(CutsceneCrossingSouls))]
    [RuntimeSerializable(true)]
    public class CutsceneTrigger2D : MonoBehaviour, IRuntimeSerializable
    {
        [Header("Quest")]
        [QuestPopup(true)]
        public string questName;

        [Header("Cutscene Config")]
        public StartMethod startMethod;
        /// <summary>
        /// Game state to switch to once the cutscene finishes; Playing also re-enables the player.
        /// </summary>
        public GameManager.States onFinished = GameManager.States.Playing;
        public Cutscene cutscene;
        public bool onlyOnce = true;

        [Header("Fade Config")]
        public bool makeFadesOutSideCutscene = false;
        public float fadeInTime = 1f;
        public float fadeOutTime = 1f;


        private bool hasTriggered = false;
        private CutsceneCrossingSouls ccs;

        [UniqueIdentifier]
        [SerializeField]
        private string _uniqueID;

        void Awake()
        {
            CrossingSouls.SaveSystem.SerializedManager.Add(UniqueID, this);

            if (cutscene != null)
            {
                cutscene.Optimize();
            }



            // The cutscene's CutsceneCrossingSouls is looked up once here, and Play calls its
            // start hook only if it was found.
            ccs = cutscene.GetComponent(typeof(CutsceneCrossingSouls)) as CutsceneCrossingSouls;

            if (ccs == null)
            {
                Debug.LogError("No se encontro el component \"CutsceneCrossingSouls\" en la cutscene " + cutscene.name);
            }
        }

        void Start()
        {
            if (startMethod == StartMethod.OnStart)
            {
                if (cutscene != null)
                {
                    // Fires if the trigger has never fired before, or every time when onlyOnce is
                    // off.
                    if (!hasTriggered || !onlyOnce)
                    {
                        hasTriggered = true;
                        Play();
                    }
                }
            }
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            if (startMethod == StartMethod.OnTrigger)
            {
                if (cutscene != null)
                {
                    if (!hasTriggered || !onlyOnce)
                    {
                        // Only colliders matching the Player tag and InteractiveArea layer count.
                        // Their parent must also carry a RealmPlayer in the Living realm, so Duat
                        // players are ignored.
                        if (Utils.CompareTagAndLayer(other, "Player", "InteractiveArea"))
                        {
                            RealmPlayer rp = other.transform.parent.GetComponent<RealmPlayer>();

                            if (rp == null || rp.Realm != Realms.Living)
                                return;

                            // hasTriggered is set before Play, so later entries are blocked while
                            // onlyOnce holds.
                            hasTriggered = true;
                            Play();
                        }
                    }
                }
            }
        }

        public void Play()
        {
            // The quest named in questName is marked Active before the cutscene starts.
            QuestTrackerController.UpdateQuestState(questName, QuestState.Active);

            // Any running conversation is stopped so it does not overlap the cutscene.
            if (PixelCrushers.DialogueSystem.DialogueManager.IsConversationActive)
                PixelCrushers.DialogueSystem.DialogueManager.StopConversation();

            if (makeFadesOutSideCutscene)
            {
                // With outside fades, every step that starts the cutscene runs in the fade-in
                // callback. All of them are skipped if the game has reached GameOver by then.
                GameManager.SceneController.FadeIn(fadeInTime, () =>
                {
                    if (GameManager.State != GameManager.States.GameOver)
                    {
                        // Cambio el estado del juego a Cutscene
                        if (GameManager.State != GameManager.States.InGameCutscene)
                            GameManager.ChangeState(GameManager.States.InGameCutscene);

                        // Disparador del comienzoo de cutscene
                        if (ccs != null)
                            ccs.OnCutsceneStart();

                        //Esperamos 2 frames y desactivamos el personaje
                        StartCoroutine(Wait2FramesToDisablePlayer());

                        //Reproduzco la cutscene
                        this.cutscene.Play();
                    }
                });
            }
            else
            {
                // Cambio el estado del juego a Cutscene
                if (GameManager.State != GameManager.States.InGameCutscene)
                    GameManager.ChangeState(GameManager.States.InGameCutscene);

                // Disparador del comienzoo de cutscene
                if (ccs != null)
                    ccs.OnCutsceneStart();

                //Esperamos 2 frames y desactivamos el personaje
                StartCoroutine(Wait2FramesToDisablePlayer());

                //Reproduzco la cutscene
                this.cutscene.Play();
            }

            // Runs as soon as Play returns, so in the fade path the quest is marked Success before
            // the fade callback has started the cutscene.
            QuestTrackerController.UpdateQuestState(questName, QuestState.Success);
        }

        /// <summary>
        /// The player is hidden only after two frames, so it stays visible for the cutscene's first
        /// two frames.
        /// </summary>
        IEnumerator Wait2FramesToDisablePlayer()
        {
            //Esperamos 2 frames
            yield return null;
            yield return null;
            PlayerManager.SetActive(false);
        }

        void OnEnable()
        {
            // Removing the handler before adding it keeps exactly one subscription if OnEnable
            // runs more than once.
            cutscene.CutsceneFinished -= FadeOutHandler;
            cutscene.CutsceneFinished += FadeOutHandler;
        }
        void OnDisable()
        {
            cutscene.CutsceneFinished -= FadeOutHandler;
        }


        /// <summary>
        /// When the end state is Playing, the player is re-enabled at once. With outside fades, the
        /// state change waits for the fade-out callback, and no change is made if the game is
        /// already in the end state.
        /// </summary>
        void FadeOutHandler(System.Object sender, CutsceneEventArgs e)
        {
            if (onFinished == GameManager.States.Playing)
                PlayerManager.SetActive(true);

            if (makeFadesOutSideCutscene)
            {
                GameManager.SceneController.FadeOut(fadeOutTime, () =>
                {
                    if (onFinished != GameManager.State)
                    {
                        GameManager.ChangeState(onFinished);
                    }
                });
            }
            else if (onFinished != GameManager.State)
            {
                GameManager.ChangeState(onFinished);
            }
        }


        #region RuntimeSerializable

        public void WriteSerializationData(RuntimeSerializationInfo _info)
        {
            // Only hasTriggered is saved; ReadSerializationData restores it from the same
            // "_hasTriggered" key.
            _info.AddValue<bool>("_hasTriggered", hasTriggered);
        }
        public object ReadSerializationData(RuntimeSerializationInfo _info)
        {
            hasTriggered = _info.GetValue<bool>("_hasTriggered");

            return this;
        }

        #endregion


        #region Properties

        public string UniqueID
        {
            get { return _uniqueID; }
        }

        #endregion
    }
}
