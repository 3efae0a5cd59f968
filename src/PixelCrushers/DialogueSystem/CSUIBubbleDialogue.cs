/*
 * Shows dialogue as a speech bubble pinned above whoever is speaking. On each conversation line it
 * works out the speaker's display name and moves the panel to the speaker's "Notification" child,
 * snapped to a 0.04-unit grid. If the speaker has no transform, it stops the conversation instead.
 * Opening adds the panel to the game camera's targets, and closing removes it. The base Close is
 * held back by the same 0.35 s so the camera blend can finish. The typewriter's begin and end
 * events hide the continue image and then fade it back in, and Start runs the base start one frame
 * late.
 */
using System.Collections;
using CrossingSouls;
using Candlelight.UI;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using CrossingSouls.Player;

namespace PixelCrushers.DialogueSystem
{
    [AddComponentMenu("Dialogue System/Crossing Souls/UI/Dialogue/CS UI Bubble Dialogue")]
    public class CSUIBubbleDialogue : CSUIDialogue
    {

        public Image continueButton;

        #region Runtimes

        /// <summary>
        /// Seconds used for both the camera add/remove blend and the wait before the base Close, so
        /// the two stay in step.
        /// </summary>
        private const float timeToAddRemoveToCamera = 0.35f;

        #endregion
        
        #region Unity

        public override void Start()
        {
            // Runs base.Start one frame later, through the coroutine below.
            StartCoroutine(WaitOneFrameToStart());
        }

        IEnumerator WaitOneFrameToStart()
        {
            yield return null;

            base.Start();

            // A zero width on the player subtitle line after that frame means the canvas layout
            // was not rebuilt; it only logs a message and setup carries on.
            if (dialogue.pcSubtitle.line.rectTransform.sizeDelta.x == 0f)
            {
                Debug.Log("<b><color=red>Reinicia la escena. Unity no ha recalculado bien los canvas del dialogue</color></b>");
            }
        }

        public override void OnEnable()
        {
            base.OnEnable();
            // Removing before adding keeps a handler from being registered twice when the
            // component is enabled again.
            writterEffect.onBegin.RemoveListener(OnBegin);
            writterEffect.onBegin.AddListener(OnBegin);
            writterEffect.onEnd.RemoveListener(OnEnd);
            writterEffect.onEnd.AddListener(OnEnd);
        }

        public override void OnDisable()
        {
            base.OnDisable();
            writterEffect.onBegin.RemoveListener(OnBegin);
            writterEffect.onEnd.RemoveListener(OnEnd);
        }

        #endregion

        #region Languages

        protected override void OnLanguageChange(string newLanguage)
        {
            // Sets the pixel font on the NPC line, the reminder and the response buttons; the
            // player subtitle's font is left unchanged here.
            Font pixelFont = i18n.GetFont(CrossingSouls.i18n.LanguageFontEnum.Pixel);

            dialogue.npcSubtitle.line.font = pixelFont;
            dialogue.npcSubtitle.portraitName.font = pixelFont;
            dialogue.responseMenu.subtitleReminder.line.font = pixelFont;
            dialogue.responseMenu.subtitleReminder.portraitName.font = pixelFont;
            dialogue.responseMenu.buttonTemplate.label.font = pixelFont;
        }

        #endregion

        #region Runtimes
        
        public override void Open()
        {
            base.Open();
            // The continue image starts hidden; OnEnd shows it once the typewriter finishes.
            continueButton.gameObject.SetActive(false);
            GameManager.CSCamera.AddTarget(dialogue.panel.transform, duration: timeToAddRemoveToCamera);
        }

        public override void Close()
        {
            // The camera starts dropping the panel at once, while base.Close runs only after
            // timeToAddRemoveToCamera. The active-UI check in CSUIDialogue.Close therefore happens
            // after the delay.
            GameManager.CSCamera.RemoveTarget(dialogue.panel.transform, timeToAddRemoveToCamera);
            continueButton.gameObject.SetActive(false);
            StartCoroutine(new WaitForSecondsWithAction(timeToAddRemoveToCamera, () => { base.Close(); }));
        }

        #endregion

        #region Subtitle

        public override void ShowResponses(Subtitle subtitle, Response[] responses, float timeout)
        {
            // Choices are anchored to the active player character's "Notification" child, not to
            // the speaker.
            Vector3 notificationPos =
                CrossingSouls.Player.PlayerManager.Instance.ActiveCharacter.Parent.InteractiveArea.transform
                    .Find("Notification").position;

            // Rounds to the nearest multiple of 0.04. For example, x = 1.23 gives 30.75, which
            // rounds to 31, giving 1.24. The z value is kept as is.
            float x = Mathf.Round(notificationPos.x / 0.04f) * 0.04f;
            float y = Mathf.Round(notificationPos.y / 0.04f) * 0.04f;
            float z = notificationPos.z;
            dialogue.responseMenu.panel.rectTransform.position = new Vector3(x, y, z);

            // Fades the continue image to gray over 0.5 s while choices are shown; useAlpha is
            // false, so only the color changes.
            continueButton.CrossFadeColor(Color.gray, 0.5f, false, false);

            base.ShowResponses(subtitle, responses, timeout);

            // An empty speaker name, which OnConversationLine sets for speakers without a Usable,
            // hides the name label in the reminder.
            dialogue.responseMenu.subtitleReminder.portraitName.gameObject.SetActive(!string.IsNullOrEmpty(subtitle.speakerInfo.Name));
        }

        public override void ShowSubtitle(Subtitle subtitle)
        {
            base.ShowSubtitle(subtitle);
            
            // Same empty-name rule, applied to the player subtitle's name label.
            dialogue.pcSubtitle.portraitName.gameObject.SetActive(!string.IsNullOrEmpty(subtitle.speakerInfo.Name));
        }

        #endregion
        
        #region Events

        protected override void OnConversationLine(Subtitle subtitle)
        {
            // Every dialogue UI in the scene gets this message; only the one registered with
            // DialogueManager acts on it.
            if (DialogueManager.DialogueUI != this)
            {
                return;
            }

            // The base call picks the typewriter clip and splits the text into chunks using the
            // name as it arrived, before it is replaced below.
            base.OnConversationLine(subtitle);

            Transform speaker = subtitle.speakerInfo.transform;
            // Without a transform there is nothing to anchor the bubble to, so the whole
            // conversation is stopped.
            if (speaker == null)
            {
                Debug.LogWarning("Transform of speaker is null");
                DialogueManager.StopConversation();
                return;
            }

            // The player is recognised by comparing the speaker with the active character's
            // InteractiveArea transform. Its name is looked up in the Player localization database
            // under "_" + CharacterName + "Name".
            if (speaker == PlayerManager.Instance.ActiveCharacter.Parent.InteractiveArea.transform)
            {
                subtitle.speakerInfo.Name = CrossingSouls.i18n.GetLocalizedText(i18n.LocalizedDatabaseEnum.Player, "_" + PlayerManager.Instance.ActiveCharacter.CharacterName + "Name");
            }
            else
            {
                Usable usable = speaker.GetComponent(typeof(Usable)) as Usable;

                // A speaker with no Usable gets an empty name, which hides the name labels in
                // ShowSubtitle and ShowResponses.
                subtitle.speakerInfo.Name = usable ? usable.GetName() : string.Empty;
            }
                
            Transform notification = speaker.FindChild("Notification");

            // If there is no Notification child, only a warning is logged and the panel keeps its
            // last position; the name has already been set.
            if (notification == null)
            {
                Debug.LogWarningFormat(
                    "CSUIBubbleDialogue Warning: No se encontro el gameObject \"Notification\" en <b>{0}</b> de la escena <b>{1}</b>",
                    speaker.parent, SceneManager.GetActiveScene().name);
                return;
            }

            // Same 0.04 grid snap as ShowResponses, so bubble and choices line up on the same
            // pixel steps.
            var pos = notification.position;
            float x = Mathf.Round(pos.x / 0.04f) * 0.04f;
            float y = Mathf.Round(pos.y / 0.04f) * 0.04f;
            dialogue.panel.rectTransform.position = new Vector3(x, y, notification.position.z);
        }

        protected override void OnConversationLineCancelled(Subtitle subtitle)
        {
            // Both cancellation handlers only write a log entry.
            Debug.Log(subtitle.speakerInfo.Name);
        }

        protected override void OnConversationCancelled(Transform actor)
        {
            Debug.Log(actor.parent.name);
        }

        #endregion

        #region Coroutines

        void OnBegin()
        {
            // A new line has started typing, so the continue image is hidden until OnEnd.
            continueButton.gameObject.SetActive(false);
            StopCoroutine(OnEndCO());
        }

        void OnEnd()
        {
            StopCoroutine(OnEndCO());
            StartCoroutine(OnEndCO());
        }

        IEnumerator OnEndCO()
        {
            // Alpha is set to 0 before the image is turned on so it fades in rather than flashing
            // at full opacity. CrossFadeAlpha then tweens it to 1 over 0.5 s, following the game's
            // time scale.
            continueButton.canvasRenderer.SetAlpha(0);
            continueButton.gameObject.SetActive(true);
            continueButton.CrossFadeAlpha(1f, 0.5f, false);
            while (continueButton.canvasRenderer.GetColor().a < 0f)
            {
                yield return null;
            }
        }

        #endregion
    }
}
