/*
 * Tutorial dialogue UI with the pixel font and a continue image that is made invisible when typing
 * begins and fades back in when it ends, without ever being turned off. OnConversationLine only
 * splits the text into pieces and does not call the base, so the per-speaker typewriter clip is
 * chosen in ShowSubtitle alone. Showing responses fades the continue image to gray.
 */
using System;
using CrossingSouls;
using PixelCrushers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = System.Object;

namespace PixelCrushers.DialogueSystem
{
    [AddComponentMenu("Dialogue System/Crossing Souls/UI/Dialogue/CS UI Tutorial Dialogue")]
    public class CSUITutorialDialogue : CSUIDialogue
    {
        public Image continueButton;

        #region Mono
        
        public override void OnEnable()
        {
            base.OnEnable();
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
            Font pixelFont = i18n.GetFont(CrossingSouls.i18n.LanguageFontEnum.Pixel);

            dialogue.npcSubtitle.line.font = pixelFont;
            dialogue.responseMenu.subtitleReminder.line.font = pixelFont;
            dialogue.responseMenu.buttonTemplate.label.font = pixelFont;
        }

        #endregion

        #region Runtimes
        
        public override void Open()
        {
            base.Open();
        }

        #endregion

        #region Subtitle

        public override void ShowSubtitle(Subtitle subtitle)
        {
            base.ShowSubtitle(subtitle);
        }

        public override void ShowResponses(Subtitle subtitle, Response[] responses, float timeout)
        {
            // The last argument is true, so gray's alpha is applied as well as its color, unlike
            // the bubble UI.
            continueButton.CrossFadeColor(Color.gray, 0.5f, false, true);

            base.ShowResponses(subtitle, responses, timeout);
        }

        #endregion

        #region Events

        protected override void OnConversationLine(Subtitle subtitle)
        {
            if (DialogueManager.DialogueUI != this) return;
            // The base is skipped on purpose here, so this line sets no typewriter clip; splitting
            // into pieces is still needed for ShowSubtitle.
            FormattedText(subtitle, dialogue.npcSubtitle.line);
        }

        public override void OnContinue()
        {
            base.OnContinue();
        }

        public override void Close()
        {
            base.Close();
        }

        #endregion

        #region Coroutines

        void OnBegin()
        {
            // Only alpha changes here; the image stays active the whole time.
            continueButton.canvasRenderer.SetAlpha(0);
        }

        void OnEnd()
        {
            // Fades back to full alpha over 0.5 s once typing ends, following the time scale.
            continueButton.CrossFadeAlpha(1f, 0.5f, false);
        }

        #endregion
    }
}
