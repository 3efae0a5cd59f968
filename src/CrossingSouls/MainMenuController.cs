/*
 * Runs the main menu as a stack of panels: opening a panel hides the current top and pushes the
 * new one, and going back pops it and shows the one below. Awake adds shared sound and
 * back-navigation entries to the EventTriggers under the panels root, so cancel input on any wired
 * element calls GoBack. Start begins a coroutine that sets allowInteraction once the scene fade
 * ends. Until then OpenPanel, GoBack, StartNewGame and Continue return early, except that
 * OpenPanel still accepts firstPanel. Showing firstPanel, or going back to a panel named "Menu",
 * runs MenuLogic to enable Continue and Load Game from the saved games.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Diagnostics;

using CrossingSouls.Player;
using CrossingSouls.UI;

namespace CrossingSouls
{
    public class MainMenuController : MonoBehaviour
    {
        public const string NormalMenuLegend = "_NormaMenuLegend";
        public const string LoadGameMenuLegend = "_LoadGameMenuLegend";

        /// <summary>
        /// Clips played through PlayAudio; any clip left unassigned is skipped silently, because
        /// PlayAudio returns on null.
        /// </summary>
        [Header("AudioClip")]
        public AudioClip onSubmit;
        public AudioClip onSelected;
        public AudioClip onValueChange;
        public AudioClip onBack;
        [Space(20)]
        public AudioClip onStartGame;

        /// <summary>
        /// Scene name that StartNewGame passes to LoadLevel.
        /// </summary>
        [Header("Start Scene")]
        [LevelPopup]
        public string startScene;

        [Header("Special Panels")]
        public GameObject backgroundPanel;
        /// <summary>
        /// Start pushes this panel as the bottom of the stack. It is the only panel OpenPanel
        /// accepts while allowInteraction is false, and opening it runs MenuLogic.
        /// </summary>
        public GameObject firstPanel;

        [Header("Version")]
        public Text version;

        [Space(20)]
        public GameObject panels;
        public Transform[] PS4MenuOptionsToDisable;
        public Transform[] MACMenuOptionsToDisable;
        public GameObject legend;

        private AudioSource _audioSource;
        /// <summary>
        /// Panels opened so far, with the visible one on top; GoBack never pops the last entry, so
        /// the bottom panel stays as the root.
        /// </summary>
        private Stack<GameObject> _stack;
        /// <summary>
        /// Set true by HaltInteractionWhileFading; gates OpenPanel, GoBack, StartNewGame and
        /// Continue.
        /// </summary>
        public bool allowInteraction;

        #region Awake/Init
        void Awake()
        {
            _stack = new Stack<GameObject>();

            // PlayAudio uses this source, so an AudioSource must sit on this same GameObject.
            _audioSource = GetComponent(typeof(AudioSource)) as AudioSource;
            // Runs in Awake so triggers are wired before Start opens the first panel and selects
            // an element in it.
            SetupEvents(panels.transform);
        }

        void Start()
        {
            // StartCoroutine runs the body right away up to its first yield. With no fade in
            // progress, allowInteraction is already true when OpenPanel runs below; during a fade
            // it is still false, which is why OpenPanel exempts firstPanel.
            StartCoroutine(HaltInteractionWhileFading());
            backgroundPanel.SetActive(true);
            OpenPanel(firstPanel);
            // Hover focus stays on while this menu exists; OnDestroy turns it off again.
            GameManager.IncontrolInputModule.focusOnMouseHover = true;
            legend.SetActive(true);

            // The state change is requested only when the state is not already MainMenu.
            if (GameManager.State != GameManager.States.MainMenu)
            {
                GameManager.ChangeState(GameManager.States.MainMenu);
            }

            version.text = Application.version;
        }

        #endregion
        /// <summary>
        /// For each non-null transform, makes its "LeftHandler" and "RightHandler" children and the
        /// option itself non-interactable, then deactivates the option. Null entries are skipped,
        /// and a handler child, once found, is expected to carry a Selectable.
        /// </summary>
        public static void DisableMenuOptions(Transform[] transforms)
        {
            for (int i = 0; i < transforms.Length; i++)
            {
                if (transforms[i] != null)
                {

                    Transform leftTranform = transforms[i].Find("LeftHandler");
                    Transform rightTransform = transforms[i].Find("RightHandler");

                    if (leftTranform != null)
                    {
                        leftTranform.gameObject.GetComponent<Selectable>().interactable = false;
                    }

                    if (rightTransform != null)
                    {
                        rightTransform.gameObject.GetComponent<Selectable>().interactable = false;
                    }


                    // Unlike the handlers, the option's own Selectable is optional.
                    Selectable myselectable = transforms[i].gameObject.GetComponent<Selectable>();
                    if (myselectable != null)
                    {
                        myselectable.interactable = false;
                    }

                    transforms[i].gameObject.SetActive(false);
                }
            }

        }

        void OnDisable()
        {
        }

        void OnDestroy()
        {
            // Turns off the hover focus that Start turned on, except while the application is
            // quitting.
            if (!GameManager.ApplicationIsQuitting)
            {
                GameManager.IncontrolInputModule.focusOnMouseHover = false;
            }
        }

        /// <summary>
        /// Collects every EventTrigger under panel and appends Entry objects built once here, so
        /// every wired trigger shares the same instances. Buttons and SlotMenus get Select, Submit
        /// and Cancel. HorizontalSwapper objects also get Move.
        /// </summary>
        private void SetupEvents(Transform panel)
        {

            List<EventTrigger> allTriggers = new List<EventTrigger>(Utils.GetAllComponentsInHierarchy<EventTrigger>(panel));

            // Fires on the Cancel event rather than pointer exit: it plays onBack, then pops the
            // panel stack through GoBack.
            EventTrigger.Entry pointerExitEvent = new EventTrigger.Entry
            {
                eventID = EventTriggerType.Cancel
            };

            pointerExitEvent.callback.AddListener((e) =>
            {
                PlayAudio(onBack);
                GoBack();
            });


            EventTrigger.Entry selectEvent = new EventTrigger.Entry
            {
                eventID = EventTriggerType.Select
            };

            selectEvent.callback.AddListener((e) =>
            {
                PlayAudio(onSelected);
            });

            EventTrigger.Entry submitEvent = new EventTrigger.Entry
            {
                eventID = EventTriggerType.Submit
            };
            submitEvent.callback.AddListener((e) =>
            {
                PlayAudio(onSubmit);
            });

            EventTrigger.Entry moveEvent = new EventTrigger.Entry
            {
                eventID = EventTriggerType.Move
            };
            moveEvent.callback.AddListener((e) =>
            {
                // Only Left or Right moves play onValueChange; Up and Down moves make no sound
                // here.
                AxisEventData axisEvent = e as AxisEventData;
                if (axisEvent.moveDir == MoveDirection.Left || axisEvent.moveDir == MoveDirection.Right)
                {
                    PlayAudio(onValueChange);
                }

            });

            for (int i = 0; i < allTriggers.Count; i++)
            {
                EventTrigger trigger;
                trigger = allTriggers[i];
                if (trigger.GetComponent<Button>() || trigger.GetComponent<SlotMenu>())
                {
                    trigger = allTriggers[i];
                    trigger.triggers.Add(selectEvent);
                    trigger.triggers.Add(submitEvent);
                    trigger.triggers.Add(pointerExitEvent);
                }

                if (trigger.GetComponent<HorizontalSwapper>())
                {
                    trigger.triggers.Add(selectEvent);
                    trigger.triggers.Add(submitEvent);
                    trigger.triggers.Add(moveEvent);
                    trigger.triggers.Add(pointerExitEvent);
                }
            }
        }

        /// <summary>
        /// Stops any clip already playing, so this one source plays a single sound at a time and a
        /// new sound cuts off the previous one.
        /// </summary>
        public void PlayAudio(AudioClip clip)
        {
            if (clip == null)
            {
                return;
            }
            _audioSource.Stop();
            _audioSource.clip = clip;
            _audioSource.Play();
        }

        /// <summary>
        /// Depth-first search: tests the panel's own component first, then recurses into each child
        /// in order, and returns the first component that passes predicate. Returns default(T) if
        /// nothing matches. Example: for children A (non-interactable button) and B (interactable
        /// button), the result is B.
        /// </summary>
        public T GetFirst<T>(Transform panel, System.Predicate<T> predicate)
        {
            // Check if this panel meets the predicate
            if (panel.GetComponent<T>() != null && predicate(panel.GetComponent<T>()))
            {
                return panel.GetComponent<T>();
            }
            else
            {
                for (int i = 0; i < panel.childCount; i++)
                {
                    // Each recursive call returns default unless something in that child's subtree
                    // matched.
                    T obj = GetFirst(panel.GetChild(i), predicate);
                    if (obj != null && predicate(obj))
                    {
                        return obj;
                    }
                }
            }

            return default(T);
        }

        public void OpenPanel(GameObject panel)
        {
            // While interaction is halted, only the root panel can be opened.
            if (!allowInteraction && panel != firstPanel)
            {
                return;
            }
            if (_stack.Count > 0)
            {
                _stack.Peek().SetActive(false);
            }
            // Pushing does not check for duplicates, so reopening the current panel adds a second
            // entry that GoBack must pop.
            _stack.Push(panel);
            panel.SetActive(true);

            if (panel == firstPanel)
            {
                // Only the first panel refreshes the Continue and Load Game buttons here; GoBack
                // identifies that panel by the name "Menu" instead.
                MenuLogic(panel.transform);
            }

            // Select the FIRST graphic element of this panel
            Selectable selectable = GetFirst<Selectable>(panel.transform, s => s.IsInteractable());

            if (selectable)
            {
                EventTrigger eventTrigger = selectable.GetComponent(typeof(EventTrigger)) as EventTrigger;
                if (eventTrigger)
                {
                    // The trigger is disabled around the programmatic selection so its Select
                    // entry does not play onSelected. Automatic selection only happens when the
                    // found Selectable has an EventTrigger.
                    eventTrigger.enabled = false;
                    EventSystem.current.SetSelectedGameObject(selectable.gameObject);
                    eventTrigger.enabled = true;
                }
            }
        }

        /// <summary>
        /// Does nothing while interaction is halted or when only the root panel is on the stack.
        /// </summary>
        public void GoBack()
        {

            if (!allowInteraction)
            {
                return;
            }

            // If only have one panel, dont go back
            if (_stack.Count > 1)
            {
                _stack.Pop().SetActive(false);
                _stack.Peek().SetActive(true);

                // Identifies the main menu panel by its GameObject name, so renaming that panel
                // would stop the save-based button refresh.
                if (_stack.Peek().name == "Menu")
                {
                    MenuLogic(_stack.Peek().transform);
                }

                // Select the FIRST graphic element of this panel
                Selectable selectable = GetFirst<Selectable>(_stack.Peek().transform, s => s.IsInteractable());

                if (selectable)
                {
                    EventTrigger eventTrigger = selectable.GetComponent(typeof(EventTrigger)) as EventTrigger;
                    if (eventTrigger)
                    {
                        // Same trick as in OpenPanel: selecting silently so going back plays only
                        // onBack.
                        eventTrigger.enabled = false;
                        EventSystem.current.SetSelectedGameObject(selectable.gameObject);
                        eventTrigger.enabled = true;
                    }
                }

            }

        }



        public void StartNewGame()
        {

            if (!allowInteraction)
            {
                return;
            }
            // Plays the start clip, then loads startScene into the InGameCutscene state with the
            // "LoadingScreen/01" loading screen.
            PlayAudio(onStartGame);

            GameManager.SceneController.LoadLevel(startScene, false, GameManager.States.InGameCutscene, 1, 0, () =>
            {
                // Callback passed to LoadLevel; adds the active character's sprite transform as a
                // camera target.
                GameManager.CSCamera.AddTarget(Singleton<PlayerManager>.Instance.ActiveCharacter.Parent.PlayerWorldPosition.SpriteTransform);
            }, "LoadingScreen/01");

        }

        /// <summary>
        /// Loads the slot recorded as LasSlotUsed in the save returned by ExistAnySavedGame. Does
        /// nothing if no saved game exists.
        /// </summary>
        public void Continue()
        {
            if (!allowInteraction)
            {
                return;
            }

            SaveSystem.Save mySave;
            if (GameManager.SerializedManager.ExistAnySavedGame(out mySave))
            {
                // The flag is set before LoadSlot so that code running during the load can see it.
                GameManager.SerializedManager.IsGameLoadedFromSave = true;
                GameManager.SerializedManager.LoadSlot(mySave.LasSlotUsed, 2f, 1f);
            }
        }

        /// <summary>
        /// Not gated by allowInteraction.
        /// </summary>
        public void Exit()
        {
            if (Application.isEditor)
            {
                Application.Quit();
            }
            else
            {
                // Killing the process ends it at once, so quit and destroy callbacks do not run in
                // builds.
                Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// Enables Continue when the save reports a last-used slot and Load Game when any saved
        /// game exists. The panel must have direct children named exactly "Continue" and "Load
        /// Game", each with a Button.
        /// </summary>
        private void MenuLogic(Transform panel)
        {
            SaveSystem.Save mySave;
            GameManager.SerializedManager.ExistAnySavedGame(out mySave);

            panel.FindChild("Continue").GetComponent<Button>().interactable = (mySave.LasSlotUsed != null);
            panel.FindChild("Load Game").GetComponent<Button>().interactable = (GameManager.SerializedManager.ExistAnySavedGame());
        }


        private IEnumerator HaltInteractionWhileFading()
        {
            // Polls once per frame until the scene controller stops fading.
            while (GameManager.SceneController.isFading)
            {
                yield return null;
            }
            allowInteraction = true;
        }
    }
}
