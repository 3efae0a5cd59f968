/*
 * Starts a cutscene either in Start or when the player's interactive area, belonging to a
 * RealmPlayer in the Duat realm, enters this 2D trigger. Play sets the quest active and moves the
 * game into the in-game cutscene state. It then notifies the CutsceneCrossingSouls component,
 * disables the player two frames later and plays the cutscene, optionally behind a screen fade. On
 * CutsceneFinished, FadeOutHandler may re-enable the player and switches to onFinished, fading out
 * first if fades are set. hasTriggered is saved and loaded under UniqueID, so a once-only trigger
 * that has fired stays fired after loading.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;
using System.Collections;
using CrossingSouls.SaveSystem;
using CrossingSouls.Quest;
using CrossingSouls.Player;
using VoxelBusters.RuntimeSerialization;
using CinemaDirector;

namespace CinemaDirector
{
    /// <summary>
    /// A basic Cutscene trigger that can play a specified Cutscene when triggered.
    ///
    /// It plays when the player's interactive area enters it in the Duat realm, and only once unless onlyOnce is off.
    /// </summary>
    [RequireComponent(typeof(BoxCollider2D))]
    [RequireComponent(typeof(CutsceneCrossingSouls))]
    [RuntimeSerializable(null, true, false)]
    public class CutsceneTrigger2DDuat : MonoBehaviour, IRuntimeSerializable
    {
        [Header("Quest")]
        [QuestPopup(true)]
        public string questName;

        [Header("Cutscene Config")]
        public StartMethod startMethod;
        public Cutscene cutscene;
        /// <summary>
        /// The game state entered when the cutscene finishes; only Playing also re-enables the
        /// player.
        /// </summary>
        public GameManager.States onFinished = GameManager.States.Playing;
        public bool onlyOnce = true;

        [Header("Fade Config")]
        public bool makeFadesOutSideCutscene;
        public float fadeInTime = 1f;
        public float fadeOutTime = 1f;

        [UniqueIdentifier]
        [SerializeField]
        private string _uniqueID;

        /// <summary>
        /// Set just before each Play call and persisted through the serialization methods below.
        /// </summary>
        private bool hasTriggered;

        private CutsceneCrossingSouls ccs;

        // ---------------------------------------------------------------------

        void Awake()
        {
            // Register to serialization
            SerializedManager.Add(UniqueID, this);

            if (cutscene != null)
            {
                //If the Cutscene is not already optimized, optimize it.
                cutscene.Optimize();
            }

            // If the component is missing, only an error is logged; later uses of ccs check for
            // null.
            ccs = cutscene.GetComponent(typeof(CutsceneCrossingSouls)) as CutsceneCrossingSouls;
            if(ccs == null)
            {
             Debug.LogError("No se encontro el component \"CutsceneCrossingSouls\" en la cutscene " + cutscene.name);
            }
        }

        void Start()
        {
            // Fires when it has never fired, or on every Start when onlyOnce is off.
            if (startMethod == StartMethod.OnStart && cutscene != null)
            {
                //If this trigger only fires once and has not already fired, fire.
                if (!hasTriggered || !onlyOnce)
                {
                    //Play the desired Cutscene.
                    hasTriggered = true;
                    Play();
                }
            }
        }

        ///------------------------ PLAYER TRIGGERING ---------------------------

        void OnTriggerEnter2D(Collider2D other)
        {
            //Play the cutscene if it successfully triggers on a player.
            if (startMethod == StartMethod.OnTrigger && cutscene != null)
            {
                //If this trigger only fires once and has not already fired, fire.
                if (!hasTriggered || !onlyOnce)
                {
                    // Besides the tag and layer check, the collider's parent must carry a
                    // RealmPlayer whose Realm is Duat.
                    if (Utils.CompareTagAndLayer(other, "Player", "InteractiveArea") &&
                        other.transform.parent.GetComponent<RealmPlayer>().Realm == Realms.Duat)
                    {
                        hasTriggered = true;
                        this.Play();
                    }
                }
            }
        }

        public void Play()
        {
            // Both quest updates run inside Play, so the quest is marked Success as soon as Play
            // returns, not when the cutscene ends.
            QuestTrackerController.UpdateQuestState(questName,QuestState.Active);

            // With fades on, every start step runs in the callback given to FadeIn; without them,
            // they run at once in the same order.
            if(makeFadesOutSideCutscene){
                GameManager.SceneController.FadeIn(
                    fadeInTime,
                    () => {
                        // Skips the state change when the game is already in the in-game cutscene
                        // state.
                        if (GameManager.State != GameManager.States.InGameCutscene)
                        {
                            GameManager.ChangeState(GameManager.States.InGameCutscene);
                        }
                        if (ccs != null)
                        {
                            ccs.OnCutsceneStart();
                        }

                        // The coroutine belongs to this component, so deactivating its object
                        // within the two frames stops it and the player stays enabled.
                        StartCoroutine(Wait2FramesToDisablePlayer());
                        cutscene.Play();
                    }
                );
            }else{

                if (GameManager.State != GameManager.States.InGameCutscene)
                {
                    GameManager.ChangeState(GameManager.States.InGameCutscene);
                }
                if(ccs != null)
                {
                    ccs.OnCutsceneStart();
                }

                StartCoroutine(Wait2FramesToDisablePlayer());
                cutscene.Play();

            }
            QuestTrackerController.UpdateQuestState(questName,QuestState.Success);
        }

        /// <summary>
        /// Each yield of null waits one frame, so the player is disabled on the second frame after
        /// Play.
        /// </summary>
        IEnumerator Wait2FramesToDisablePlayer()
        {
            yield return null;
            yield return null;
            PlayerManager.SetActive(false);
        }

        void OnEnable()
        {
            // Removing before adding keeps exactly one subscription, even when OnEnable runs more
            // than once.
            cutscene.CutsceneFinished -= FadeOutHandler;
            cutscene.CutsceneFinished += FadeOutHandler;
        }

        void OnDisable()
        {
            cutscene.CutsceneFinished -= FadeOutHandler;
        }

        void FadeOutHandler(object sender, CutsceneEventArgs e)
        {
            // The player is re-enabled only when the cutscene hands control back to Playing; other
            // end states leave it disabled.
            if (onFinished == GameManager.States.Playing)
            {
                PlayerManager.SetActive(true);
            }

            // With fades on, the state change waits for the FadeOut callback; the player may
            // already be re-enabled during the fade.
            if (makeFadesOutSideCutscene)
            {
                GameManager.SceneController.FadeOut(
                    fadeOutTime,
                    () =>
                    {
                        // Avoids calling ChangeState with the state the game is already in.
                        if (onFinished != GameManager.State)
                        {
                            GameManager.ChangeState(onFinished);
                        }
                    }
                );
            }
            else if (onFinished != GameManager.State)
            {
                GameManager.ChangeState(onFinished);
            }
        }

        ///------------------------ SAVE SYSTEM ------------------------

        public void WriteSerializationData(RuntimeSerializationInfo _info)
        {
            // The key must match the one read in ReadSerializationData, or the flag will not load.
            _info.AddValue("_hasTriggered", hasTriggered);
        }

        public object ReadSerializationData(RuntimeSerializationInfo _info)
        {
            hasTriggered = _info.GetValue<bool>("_hasTriggered");
            // Returns this same instance after updating it in place.
            return this;
        }

        public string UniqueID
        {
            get { return _uniqueID; }
        }
    }
}
