/*
 * Cutscene dialogue UI that shows a speaker portrait. For each line it takes the portrait index
 * from the entry's "Pic" field and a localized speaker name from the actor record in the master
 * database. The typewriter's begin and end events hide the continue image and then fade it in.
 * Disabling the component also stops all of its coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using Candlelight.UI;
using CrossingSouls;
using UnityEngine;
using UnityEngine.UI;

namespace PixelCrushers.DialogueSystem
{
    [AddComponentMenu("Dialogue System/Crossing Souls/UI/Dialogue/CS UI Cutscene Dialogue")]
    public class CSUICutsceneDialogue : CSUIDialogue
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
            // Ends any continue-image fade still running, so none carries on while the component
            // is disabled.
            StopAllCoroutines();
        }

        #endregion

        #region Languages

        protected override void OnLanguageChange(string newLanguage)
        {
            // Applies the pixel font to the NPC line, its name, the reminder and the response
            // buttons.
            Font pixelFont = i18n.GetFont(CrossingSouls.i18n.LanguageFontEnum.Pixel);

            dialogue.npcSubtitle.line.font = pixelFont;
            dialogue.npcSubtitle.portraitName.font = pixelFont;
            dialogue.responseMenu.subtitleReminder.line.font = pixelFont;
            dialogue.responseMenu.subtitleReminder.portraitName.font = pixelFont;
            dialogue.responseMenu.buttonTemplate.label.font = pixelFont;
        }

        #endregion

        #region Coroutine

        void OnBegin()
        {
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
            // Fades the continue image in from zero alpha to 1 over 0.5 s once typing ends.
            continueButton.canvasRenderer.SetAlpha(0);
            continueButton.gameObject.SetActive(true);
            continueButton.CrossFadeAlpha(1f, 0.5f, false);
            while (continueButton.canvasRenderer.GetColor().a < 0f)
            {
                yield return null;
            }
        }

        #endregion

        #region RunTime

        public override void Open()
        {
            base.Open();
        }

        #endregion
        
        #region Events

        protected override void OnConversationLine(Subtitle subtitle)
        {
            if (DialogueManager.DialogueUI != this)
            {
                return;
            }

            // The base call picks the typewriter clip from the incoming speaker name before the
            // name is localized below.
            base.OnConversationLine(subtitle);

            // Looks the actor up by the speaker's id, because the portrait list and the name
            // fields live on the actor record.
            Actor actor = DialogueManager.MasterDatabase.GetActor(subtitle.speakerInfo.id);

            int picID = Field.LookupInt(subtitle.dialogueEntry.fields, "Pic");
            // Keeps the index within the actor's portraits: 1 plus one for each alternate. With
            // two alternates, Pic 7 becomes 3 and anything below 1 becomes 1.
            picID = Mathf.Clamp(picID, 1, actor.alternatePortraits.Count + 1);

            subtitle.speakerInfo.portrait = actor.GetPortraitTexture(picID);
            
            if (actor.IsPlayer)
            {
                // For player actors, spaces are removed from the key, so "Big Joe" looks up
                // "_BigJoeName"; other names are used as they are, e.g. "_ChrisName".
                string characterString = actor.Name == "Big Joe" ? "BigJoe" : actor.Name;
                subtitle.speakerInfo.Name = i18n.GetLocalizedText(i18n.LocalizedDatabaseEnum.NPC, string.Format("_{0}Name", characterString));
            }
            else
            {
                // For non-player actors, a non-empty LocalizedName field is used as the NPC
                // database key; otherwise the raw actor name is shown.
                subtitle.speakerInfo.Name = !string.IsNullOrEmpty(actor.LookupValue("LocalizedName")) ? i18n.GetLocalizedText(i18n.LocalizedDatabaseEnum.NPC, actor.LookupValue("LocalizedName")) : actor.Name;
            }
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

    }
}
