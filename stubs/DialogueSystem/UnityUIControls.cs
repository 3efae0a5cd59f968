// Stand-in for the dialogue add-on (PixelCrushers.DialogueSystem): the Unity UI dialogue controls, response button and typewriter.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>The root of a Unity UI dialogue UI: its canvas stays up, the controls below show and hide themselves.</summary>
    [Serializable]
    public class UnityUIRoot : AbstractUIRoot
    {
        public override void Show() { }
        public override void Hide() { }
    }

    [Serializable]
    public class UnityUIDialogueControls : AbstractDialogueUIControls
    {
        public Graphic panel;
        public UnityUISubtitleControls npcSubtitle = new UnityUISubtitleControls();
        public UnityUISubtitleControls pcSubtitle = new UnityUISubtitleControls();
        public UnityUIResponseMenuControls responseMenu = new UnityUIResponseMenuControls();

        public override AbstractUISubtitleControls NPCSubtitle { get { return npcSubtitle; } }
        public override AbstractUISubtitleControls PCSubtitle { get { return pcSubtitle; } }
        public override AbstractUIResponseMenuControls ResponseMenu { get { return responseMenu; } }

        public override void ShowPanel() { Tools.SetGameObjectActive(panel, true); }

        public override void SetActive(bool value)
        {
            base.SetActive(value);
            Tools.SetGameObjectActive(panel, value);
        }
    }

    [Serializable]
    public class UnityUISubtitleControls : AbstractUISubtitleControls
    {
        public Graphic panel;
        public Text line;
        public Image portraitImage;
        public Text portraitName;

        public override void SetActive(bool value)
        {
            Tools.SetGameObjectActive(panel, value);
            Tools.SetGameObjectActive(line, value);
            Tools.SetGameObjectActive(portraitImage, value);
            Tools.SetGameObjectActive(portraitName, value);
        }

        /// <summary>Puts the subtitle's text, speaker name and portrait into the controls.</summary>
        public override void SetSubtitle(Subtitle subtitle)
        {
            if (subtitle == null) return;
            if (line != null) line.text = subtitle.formattedText != null ? subtitle.formattedText.text : string.Empty;
            if (portraitName != null) portraitName.text = subtitle.speakerInfo != null ? subtitle.speakerInfo.Name : string.Empty;
            var portrait = subtitle.speakerInfo != null ? subtitle.speakerInfo.portrait : null;
            if (portraitImage != null && portrait != null)
                portraitImage.sprite = Sprite.Create(portrait, new Rect(0, 0, portrait.width, portrait.height), new Vector2(0.5f, 0.5f));
        }

        /// <summary>Sets and shows the subtitle; a typewriter on the line types it out.</summary>
        public override void ShowSubtitle(Subtitle subtitle)
        {
            base.ShowSubtitle(subtitle);
            var typewriter = line != null ? line.GetComponent(typeof(UnityUITypewriterEffect)) as UnityUITypewriterEffect : null;
            if (typewriter != null && typewriter.isActiveAndEnabled) typewriter.StartTyping(line.text);
        }
    }

    [Serializable]
    public class UnityUIResponseMenuControls : AbstractUIResponseMenuControls
    {
        public Graphic panel;
        /// <summary>Shows the line being answered while the menu is up.</summary>
        public UnityUISubtitleControls subtitleReminder = new UnityUISubtitleControls();
        /// <summary>Copied once per response, under buttonTemplateHolder (else under the template's parent).</summary>
        public UnityUIResponseButton buttonTemplate;
        public Transform buttonTemplateHolder;

        [NonSerialized] public List<GameObject> instantiatedButtons = new List<GameObject>();

        public override void SetActive(bool value)
        {
            Tools.SetGameObjectActive(panel, value);
            if (!value && subtitleReminder != null) subtitleReminder.Hide();
        }

        protected override void SetResponses(Subtitle subtitle, Response[] responses, Transform target)
        {
            if (subtitleReminder != null && subtitle != null) subtitleReminder.ShowSubtitle(subtitle);
            DestroyInstantiatedButtons();
            if (buttonTemplate == null || responses == null) return;
            buttonTemplate.gameObject.SetActive(false);
            Transform holder = buttonTemplateHolder != null ? buttonTemplateHolder : buttonTemplate.transform.parent;
            foreach (var response in responses)
            {
                var go = UnityEngine.Object.Instantiate(buttonTemplate.gameObject) as GameObject;
                if (go == null) continue;
                string text = response.formattedText != null ? response.formattedText.text : string.Empty;
                go.name = "Response: " + text;
                if (holder != null) go.transform.SetParent(holder, false);
                var button = go.GetComponent(typeof(UnityUIResponseButton)) as UnityUIResponseButton;
                if (button != null)
                {
                    button.response = response;
                    button.target = target;
                    button.Text = text;
                    button.isClickable = response.enabled;
                    if (button.button == null) button.button = go.GetComponent(typeof(Button)) as Button;
                    if (button.button != null) button.button.onClick.AddListener(button.OnClick);
                }
                go.SetActive(true);
                instantiatedButtons.Add(go);
            }
        }

        public void DestroyInstantiatedButtons()
        {
            if (instantiatedButtons == null) { instantiatedButtons = new List<GameObject>(); return; }
            foreach (var go in instantiatedButtons) if (go != null) UnityEngine.Object.Destroy(go);
            instantiatedButtons.Clear();
        }
    }

    [Serializable]
    public class UnityUIAlertControls : AbstractUIAlertControls
    {
        public Graphic panel;
        public Text line;

        public override bool IsVisible { get { return line != null && line.gameObject.activeInHierarchy; } }

        public override void SetActive(bool value)
        {
            Tools.SetGameObjectActive(panel, value);
            Tools.SetGameObjectActive(line, value);
        }
    }

    public class UnityUIQTEControls : AbstractUIQTEControls
    {
        private readonly Graphic[] qteIndicators;

        public UnityUIQTEControls(Graphic[] qteIndicators) { this.qteIndicators = qteIndicators ?? new Graphic[0]; }

        /// <summary>Hiding hides every indicator; showing leaves them to be shown one by one.</summary>
        public override void SetActive(bool value)
        {
            if (!value) foreach (var indicator in qteIndicators) Tools.SetGameObjectActive(indicator, false);
        }
    }

    /// <summary>A response button: clicking it sends OnClick(response) to the dialogue UI.</summary>
    public class UnityUIResponseButton : MonoBehaviour
    {
        public Button button;
        public Text label;

        [NonSerialized] public Response response;
        [NonSerialized] public Transform target;

        public string Text
        {
            get { return label != null ? label.text : string.Empty; }
            set { if (label != null) label.text = value; }
        }

        public bool isClickable
        {
            get { return button != null && button.interactable; }
            set { if (button != null) button.interactable = value; }
        }

        /// <summary>The button's click (the response menu hooks each copy of the template to it).</summary>
        public void OnClick()
        {
            if (target != null && response != null) target.SendMessage("OnClick", response, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>Types the Text on its object out character by character (rich-text tags whole), with a sound per character.</summary>
    public class UnityUITypewriterEffect : MonoBehaviour
    {
        public float charactersPerSecond = 50f;
        public AudioClip audioClip;
        public AudioSource audioSource;
        public UnityEvent onBegin = new UnityEvent();
        public UnityEvent onCharacter = new UnityEvent();
        public UnityEvent onEnd = new UnityEvent();

        public bool IsPlaying { get; private set; }

        [NonSerialized] private Text control;
        [NonSerialized] private string original = string.Empty;
        [NonSerialized] private Coroutine typing;

        private void Awake()
        {
            control = GetComponent(typeof(Text)) as Text;
        }

        public void StartTyping(string text)
        {
            if (typing != null) StopCoroutine(typing);
            typing = null;
            if (control == null) control = GetComponent(typeof(Text)) as Text;
            original = text ?? (control != null ? control.text : string.Empty);
            typing = StartCoroutine(Type());
        }

        /// <summary>Finishes at once: the whole text shows.</summary>
        public void Stop()
        {
            if (!IsPlaying) return;
            if (typing != null) StopCoroutine(typing);
            typing = null;
            Finish();
        }

        private void OnDisable() { Stop(); }

        private IEnumerator Type()
        {
            IsPlaying = true;
            onBegin.Invoke();
            if (control != null) control.text = string.Empty;
            int shown = 0;
            float budget = 0f;
            while (shown < original.Length)
            {
                budget += Time.unscaledDeltaTime * charactersPerSecond;
                while (budget >= 1f && shown < original.Length)
                {
                    budget -= 1f;
                    // The stub skips only rich-text tags whole, so a tag costs one step of the
                    // character budget and plays no sound; the add-on's typewriter also reads RPG
                    // Maker-style pause codes such as \. and \,, which this stub types out as
                    // plain characters.
                    if (original[shown] == '<' && original.IndexOf('>', shown) > shown) shown = original.IndexOf('>', shown) + 1;
                    else
                    {
                        if (!char.IsWhiteSpace(original[shown])) PlayCharacterAudio();
                        shown++;
                        onCharacter.Invoke();
                    }
                }
                if (control != null) control.text = original.Substring(0, shown);
                if (shown < original.Length) yield return null;
            }
            typing = null;
            Finish();
        }

        private void Finish()
        {
            if (control != null) control.text = original;
            IsPlaying = false;
            onEnd.Invoke();
        }

        private void PlayCharacterAudio()
        {
            if (audioClip == null) return;
            if (audioSource == null) audioSource = GetComponent(typeof(AudioSource)) as AudioSource;
            if (audioSource == null) audioSource = gameObject.AddComponent(typeof(AudioSource)) as AudioSource;
            audioSource.PlayOneShot(audioClip);
        }
    }
}
