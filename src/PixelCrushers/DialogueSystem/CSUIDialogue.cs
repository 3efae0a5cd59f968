/*
 * Base dialogue UI that the bubble, cutscene, tutorial and one-character variants build on.
 * OnConversationLine splits each line into pieces of up to four wrapped lines with
 * SplitTextHyperText. ShowSubtitle then shows one piece at a time, and the continue input in
 * Update finishes typing, shows the next piece, or moves the conversation on. Almost every entry
 * point returns at once unless DialogueManager.DialogueUI is this instance, so several of these
 * UIs can sit in one scene. Open and Close switch the game between Playing and Dialogue, showing
 * responses swaps input bindings and sets wrap-around button navigation, and conversation end
 * increments a Lua counter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Candlelight.UI;
using CrossingSouls;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Debug = UnityEngine.Debug;
using HyperText = Candlelight.UI.HyperText;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// The Unity UI implementation of <see cref="AbstractDialogueUI"/>.
    /// </summary>
    public class CSUIDialogue : AbstractDialogueUI
    {
        /// <summary>
        /// The Unity UI root.
        /// </summary>
        public UnityUIRoot unityUIRoot;

        /// <summary>
        /// Called with this UI and the current subtitle on each continue; Close sets it to null so
        /// it does not carry into the next conversation.
        /// </summary>
        public Action<CSUIDialogue, Subtitle> OnContinueAction;

        /// <summary>
        /// The Unity UI dialogue controls.
        /// </summary>
        public UnityUIDialogueControls dialogue;

        /// <summary>
        /// The Unity UI QTE indicators.
        /// </summary>
        public UnityEngine.UI.Graphic[] qteIndicators;

        /// <summary>
        /// Alert message display.
        /// </summary>
        public UnityUIAlertControls alert;
        public TypewritterClip typewritterClip;
        
        private UnityUIQTEControls qteControls;
        /// <summary>
        /// Typewriter on the NPC subtitle line, fetched in Awake; subclasses hook its begin and end
        /// events in OnEnable.
        /// </summary>
        protected UnityUITypewriterEffect writterEffect;
        protected bool isConversationCanceled = false;

        public override AbstractUIRoot UIRoot { get { return unityUIRoot; } }
        public override AbstractDialogueUIControls Dialogue { get { return dialogue; } }
        public override AbstractUIQTEControls QTEs { get { return qteControls; } }
        public override AbstractUIAlertControls Alert { get { return alert; } }
        
        /// <summary>
        /// Pieces of the current line not yet shown. ShowSubtitle takes index 0, and Update checks
        /// Count to decide whether another piece is waiting.
        /// </summary>
        protected List<string> _chunks = new List<string>();
        /// <summary>
        /// -1 until a conversation starts under this UI; OnConversationEnd skips the Lua update
        /// while it is -1.
        /// </summary>
        protected int currentConversationID = -1;

        #region Unity

        public override void Awake()
        {
            base.Awake();
            qteControls = new UnityUIQTEControls(qteIndicators);

            writterEffect = dialogue.npcSubtitle.line.GetComponent(typeof(UnityUITypewriterEffect)) as UnityUITypewriterEffect;
        }

        public virtual void OnEnable()
        {
            // Unsubscribing first keeps the handler from being added twice across enable cycles.
            SettingsController.OnLanguageChange -= OnLanguageChange;
            SettingsController.OnLanguageChange += OnLanguageChange;
        }

        public virtual void OnDisable()
        {
            SettingsController.OnLanguageChange -= OnLanguageChange;
        }

        #endregion

        #region Languages

        protected virtual void OnLanguageChange(string newLanguage)
        {
        }

        #endregion

        #region Inputs

        public override void Update()
        {
            // Because && binds tighter than ||, this returns when the response menu is active or
            // when another UI is in charge. Choices are then handled by button selection, not by
            // continue.
            if (dialogue.responseMenu.panel && dialogue.responseMenu.panel.gameObject.activeInHierarchy
                || DialogueManager.DialogueUI != this) return;

            if (DialogueManager.IsConversationActive && GameManager.InputDeviceController.DialogueInputProfile.Continue.WasPressed)
            {
                // Order of priority on a continue press: finish the typing, then show the next
                // piece, then advance. A line split into 3 pieces needs 2 presses to reveal the
                // rest (plus any presses that cut typing short), and one more to continue.
                if (writterEffect != null && writterEffect.IsPlaying)
                {
                    writterEffect.Stop();
                }
                else if (_chunks.Count > 0)
                {
                    // Re-runs ShowSubtitle on the current subtitle, which takes the next piece
                    // from _chunks.
                    ShowSubtitle(DialogueManager.CurrentConversationState.subtitle);
                }
                else 
                {
                    OnContinue();
                }
            }
        }
        #endregion

        #region Format Text
        
        protected virtual void FormattedText(Subtitle subtitle, Text UIText, int linesPerChunk = 4)
        {
            // Splits using the target text's own layout, so the lines match what will be drawn;
            // the result replaces any pieces left over.
            var splitTextHyperText = new SplitTextHyperText(subtitle.formattedText.text, UIText as HyperText, linesPerChunk);
            _chunks = splitTextHyperText.DialogueChunks;
        }

        #endregion

        #region Subtitle

        public override void ShowSubtitle(Subtitle subtitle)
        {
            if (DialogueManager.DialogueUI != this) return;

            // Entries other than id 0 that have no text are skipped by continuing straight away.
            if (subtitle.dialogueEntry.id != 0 && string.IsNullOrEmpty(subtitle.dialogueEntry.DialogueText))
            {
                OnContinue();
                return;
            }
            
            writterEffect.audioClip = GetTypeWritterClip(subtitle.speakerInfo.Name);

            // Needs _chunks filled by OnConversationLine beforehand. The subtitle's text is
            // replaced with just this piece so the base shows only that part.
            subtitle.formattedText.text = _chunks[0];
            _chunks.RemoveAt(0);
            SetSubtitle(subtitle, false);
            // Hiding responses also puts the input bindings back to normal.
            HideResponses();
            base.ShowSubtitle(subtitle);
        }

        public override void HideSubtitle(Subtitle subtitle)
        {
            if (DialogueManager.DialogueUI != this) return;
            base.HideSubtitle(subtitle);
        }

        #endregion

        #region Responses

        public override void ShowResponses(Subtitle subtitle, Response[] responses, float timeout)
        {
            if (DialogueManager.DialogueUI != this) return;
            
            // Switches input to response mode; HideResponses switches it back.
            GameManager.InputDeviceController.DialogueInputProfile.SetBindingToDialogueResponse();
            base.ShowResponses(subtitle, responses, timeout);
            // Navigation is set only when there are buttons, because SetButtonsNav selects
            // buttons[0].
            if (responses.Length > 0)
            {
                StartCoroutine(SetButtonsNav());
            }
        }        
        
        public override void HideResponses()
        {
            if (DialogueManager.DialogueUI != this) return;
            
            GameManager.InputDeviceController.DialogueInputProfile.RestoreBindingsToNormal();
            dialogue.responseMenu.DestroyInstantiatedButtons();
            base.HideResponses();
        }

        /// <summary>
        /// Links the buttons in a loop. With 3 buttons, up from the first goes to the third and
        /// down from the third goes to the first. Selecting the first button waits one frame.
        /// </summary>
        IEnumerator SetButtonsNav()
        {
            List<GameObject> buttons = dialogue.responseMenu.instantiatedButtons;

            for (int i = 0; i < buttons.Count; i++)
            {
                Navigation navigation = new Navigation();
                navigation.mode = Navigation.Mode.Explicit;
                navigation.selectOnUp = i != 0 ? buttons[i - 1].GetComponent<Button>() : buttons[buttons.Count - 1].GetComponent<Button>();
                navigation.selectOnDown = i != buttons.Count - 1 ? buttons[i + 1].GetComponent<Button>() : buttons[0].GetComponent<Button>();
                buttons[i].GetComponent<Button>().navigation = navigation;
            }

            yield return null;
            EventSystem.current.SetSelectedGameObject(buttons[0]);
        }

        #endregion

        #region Events

        public override void OnContinue()
        {
            if (DialogueManager.DialogueUI != this) return;
            
            ConversationState currentConversationState = DialogueManager.Instance.CurrentConversationState;
            if (currentConversationState != null)
            {
                Subtitle subtitle = currentConversationState.subtitle;
                // Triggers OnConversationLineEnd forcibly for all participants
                if (subtitle.speakerInfo.transform != null)
                {
                    // Sends to the speaker's whole hierarchy; DontRequireReceiver means no error
                    // when nothing handles it.
                    subtitle.speakerInfo.transform.BroadcastMessage("OnConversationLineEnd", subtitle, SendMessageOptions.DontRequireReceiver);
                }

                if (subtitle.listenerInfo.transform != null)
                {
                    subtitle.listenerInfo.transform.BroadcastMessage("OnConversationLineEnd", subtitle, SendMessageOptions.DontRequireReceiver);
                }

                OnContinueAction?.Invoke(this, subtitle);
            }

            // Drops any pending Invoke of HideAlert on this component before advancing.
            CancelInvoke("HideAlert");
            base.OnContinue();
        }

        public override void Open()
        {
            if (DialogueManager.DialogueUI != this) return;
            
            // Only Playing is changed to Dialogue; any other state is left as it is.
            if (GameManager.State == GameManager.States.Playing) GameManager.ChangeState(GameManager.States.Dialogue);
            base.Open();
        }

        protected virtual void OnConversationStart(Transform actor)
        {
            if (DialogueManager.DialogueUI != this) return;
            // Stores the conversation id so OnConversationEnd can update its counter in Lua.
            currentConversationID = DialogueManager.CurrentConversationState.subtitle.dialogueEntry.conversationID;
            isConversationCanceled = false;
        }
        
        protected virtual void OnConversationLine(Subtitle subtitle)
        {
            if (DialogueManager.DialogueUI != this) return;
            // Clip and pieces are prepared here, ahead of ShowSubtitle. Wrapping always uses the
            // NPC line's rect.
            writterEffect.audioClip = GetTypeWritterClip(subtitle.speakerInfo.Name);
            FormattedText(subtitle, dialogue.npcSubtitle.line);
        }

        /// <summary>
        /// Maps speaker names to typewriter sounds. Unknown names, or a named slot left empty, fall
        /// back to Default, so a missing BigJoe clip also plays Default.
        /// </summary>
        AudioClip GetTypeWritterClip(string name)
        {
            AudioClip clip = null;
            switch (name)
            {
                case "Chris":
                    clip = typewritterClip.Chris;
                    break;
                case "Matt":
                    clip = typewritterClip.Matt;
                    break;
                case "Charlie":
                    clip = typewritterClip.Charlie;
                    break;
                case "Big Joe":
                    clip = typewritterClip.BigJoe;
                    break;
                case "Kevin":
                    clip = typewritterClip.Kevin;
                    break;
                default:
                    clip = typewritterClip.Default;
                    break;
            }

            if (clip == null)
            {
                clip = typewritterClip.Default;
            }

            return clip;
        }
        
        protected virtual void OnConversationEnd(Transform actor)
        {
            if (DialogueManager.DialogueUI != this) return;

            if (currentConversationID != -1 && !isConversationCanceled)
            {
                // For id 5 this runs "Conversation[5].Count = Conversation[5].Count+1".
                Lua.Run($"Conversation[{currentConversationID}].Count = Conversation[{currentConversationID}].Count+1");
            }
        }

        protected virtual void OnConversationLineCancelled(Subtitle subtitle)
        {
            
        }

        protected virtual void OnConversationCancelled(Transform actor)
        {
            
        }
        
        public override void Close()
        {
            if (DialogueManager.DialogueUI != this) return;

            OnContinueAction = null;
            // The condition amounts to the state being Dialogue, and only then does it return to
            // Playing.
            if (GameManager.State != GameManager.States.Playing && GameManager.State == GameManager.States.Dialogue) GameManager.ChangeState(GameManager.States.Playing);
            base.Close();
        }

        #endregion
        
    }
}

/// <summary>
/// Splits text into pieces of at most linesPerChunk rendered lines, reading line starts from the
/// HyperText component's TextGenerator. Escaped "\," pairs are removed before layout and put back
/// into the pieces afterwards.
/// </summary>
public class SplitTextHyperText
{
        private int numLines;
        private int fromIndex;
        private int length;

        private string tempChunk = string.Empty;

        private int lastOpenColorIndex;
        private int lastCloseColorIndex;

        public SplitTextHyperText(string originalText, global::Candlelight.UI.HyperText unityText, int linesPerChunk)
        {
            // Records the index of each "\" directly followed by ",", so the pair can be stripped
            // for layout and restored by position later.
            List<int> finds = new List<int>();
            for (int i = 0; i < originalText.Length; i++)
            {
                char value = originalText[i];
                if (value.Equals('\\') && i+1 < originalText.Length)
                {
                    char next = originalText[i + 1];
                    if (next.Equals(','))
                    {
                        finds.Add(i);
                    }
                }
            }

            string newOriginalText;
            newOriginalText = originalText.Replace("\\,", string.Empty);
            // The formatted text is assigned to the component so the non-public PostprocessText,
            // called by reflection, returns the string as HyperText would render it.
            newOriginalText = i18n.FormatTextLoc(unityText, newOriginalText);
            unityText.text = newOriginalText;
            
            DialogueChunks = new List<string>();

            string result = typeof(global::Candlelight.UI.HyperText)
                .GetMethod("PostprocessText", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(unityText, null) as string;
            Vector2 rectSize;
            rectSize = ((Graphic) unityText).rectTransform.sizeDelta;
            TextGenerator textGenerator = ((UnityEngine.UI.Text) unityText).cachedTextGenerator;
            var settings = unityText.GetGenerationSettings(rectSize);
            
            // Measures the full height, then lays the text out in a rect that tall so every line
            // gets a line entry and none is cut off by the panel height.
            float preferredHeight = textGenerator.GetPreferredHeight(result, settings);
            
            settings = unityText.GetGenerationSettings(new Vector2(rectSize.x, preferredHeight));
            textGenerator.Populate(result, settings);
            
            // May insert line breaks into result to keep color tags from being split across
            // pieces.
            SecureText(textGenerator, settings, linesPerChunk, ref result);
            
            DialogueChunks = Split(textGenerator, linesPerChunk, result);
            
            // prevOriginal is the running start offset of each piece. For example, a marker at 12
            // with a first piece of 10 characters is inserted into the second piece at offset 2.
            int prevOriginal = 0;
            for (int i = 0; i < DialogueChunks.Count; i++)
            {
                foreach (int find in finds)
                {
                    if (find >= prevOriginal && find < prevOriginal + DialogueChunks[i].Length)
                    {
                        int calc = find - prevOriginal;
                        DialogueChunks[i] = DialogueChunks[i].Insert(calc, "\\,"); 
                    }
                }
                prevOriginal += DialogueChunks[i].Length;
            }
            ((UnityEngine.UI.Text) unityText).text = string.Empty;
        }

        public List<string> DialogueChunks { get; private set; }
        
        private List<string> Split(TextGenerator generator, int linesPerChunk, string originalText)
        {
            List<string> chunks = new List<string>();
            if (generator.lineCount > linesPerChunk)
            {
                int i = linesPerChunk;
                for (; i <= generator.lineCount; i += linesPerChunk)
                {
                    fromIndex = generator.lines[i - linesPerChunk].startCharIdx;
                    if (i == generator.lineCount)
                    {
                        length = generator.characterCountVisible - fromIndex;
                        chunks.Add(originalText.Substring(fromIndex, length));
                        break;
                    }
                    length = generator.lines[i].startCharIdx - fromIndex;
                    chunks.Add(originalText.Substring(fromIndex, length));
                }
                if (i > generator.lineCount)
                {
                    fromIndex = generator.lines[i - linesPerChunk].startCharIdx;
                    chunks.Add(originalText.Substring(fromIndex, generator.characterCountVisible - fromIndex));
                }
            }
            else
            {
                chunks.Add(originalText);
            }

            return chunks;
        }
        
        /// <summary>
        /// Scans each piece for a "&lt;color=" that opens after its last "&lt;/color&gt;". When one
        /// is found, the character just before the tag is replaced with "\n" to push the tag onto
        /// the next line. The text is then laid out again and the check restarts. The lastOpen &gt;
        /// 0 test and the existing-newline test stop a tag from being moved again, so recursion
        /// ends once no piece has such a tag.
        /// </summary>
        private void SecureText(TextGenerator generator, TextGenerationSettings settings, int linesPerChunk, ref string originalText)
        {
            if (generator.lineCount > linesPerChunk)
            {
                for (int i = linesPerChunk; i <= generator.lineCount; i += linesPerChunk)
                {
                    fromIndex = generator.lines[i - linesPerChunk].startCharIdx;
                    // For pieces other than the last, the end is one character before the next
                    // piece's start; the last piece runs to characterCountVisible.
                    length = (i != generator.lineCount
                                 ? generator.lines[i].startCharIdx - 1
                                 : generator.characterCountVisible) - fromIndex;
                    
                    tempChunk = originalText.Substring(fromIndex, length);
                    
                    // Check for an unclosed <color=...> tag in this chunk
                    lastOpenColorIndex = tempChunk.LastIndexOf("<color=");
                    lastCloseColorIndex = tempChunk.LastIndexOf("</color>");

                    if (lastOpenColorIndex > lastCloseColorIndex && lastOpenColorIndex > 0
                        && originalText[lastOpenColorIndex + fromIndex - 1] != '\n')
                    {
                        originalText = originalText.Insert(lastOpenColorIndex + fromIndex - 1, "\n").Remove(lastOpenColorIndex + fromIndex, 1);
                        generator.Invalidate();
                        generator.Populate(originalText, settings);

                        SecureText(generator, settings, linesPerChunk, ref originalText);
                        return;
                    }
                }
            }
        }
}
