/*
 * Tutorial-style dialogue UI that puts the pixel font on the NPC line and fades in a continue
 * image each time the typewriter finishes. On Close it marks the last started conversation as seen
 * in Lua and runs a one-shot callback.
 */
using System;
using System.Collections;
using CrossingSouls;
using CrossingSouls.Player;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;

namespace PixelCrushers.DialogueSystem
{
    [AddComponentMenu("Dialogue System/Crossing Souls/UI/Dialogue/CS UI Tutorial Dialogue")]
    public class CSUICharlieDialogue : CSUIDialogue
    {
        public AudioClip charlieAmbience;
        /// <summary>
        /// Callback run once at the end of Close, then cleared.
        /// </summary>
        public System.Action OnClickAction;
        public Image continueImage;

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
        }

        #endregion

        public override void Awake()
        {
            base.Awake();
        }

        void OnBegin()
        {
            // Hides the continue image while a line is being typed.
            continueImage.gameObject.SetActive(false);
            StopCoroutine(OnEndCO());
        }

        void OnEnd()
        {
            StopCoroutine(OnEndCO());
            StartCoroutine(OnEndCO());
        }

        IEnumerator OnEndCO()
        {
            // Starts the image invisible, then fades it to full alpha over 0.5 s, following the
            // time scale.
            continueImage.canvasRenderer.SetAlpha(0);
            continueImage.gameObject.SetActive(true);
            continueImage.CrossFadeAlpha(1f, 0.5f, false);
            while (continueImage.canvasRenderer.GetColor().a < 0f)
            {
                yield return null;
            }
        }

        public override void Close()
        {
            // base.Close returns early when this isn't the active UI, but the Lua and callback
            // steps below still run.
            base.Close();
            // The conversation title is used as a Lua variable name. It is set to true only when
            // missing, so an existing value is kept.
            string currentConversation = DialogueManager.LastConversationStarted;
            if (!DialogueLua.DoesVariableExist(currentConversation))
            {
                DialogueLua.SetVariable(currentConversation, true);
            }
            if (OnClickAction != null)
            {
                // The callback is copied and cleared before it runs. If it assigns a new
                // OnClickAction, that new one is kept and does not run in this same call.
                System.Action onClick = OnClickAction;
                OnClickAction = null;
                onClick();
            }
          
        }
    }
}
