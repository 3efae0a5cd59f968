// Stand-in for the dialogue add-on (PixelCrushers.DialogueSystem): the dialogue UI interface and its abstract bases.
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>What the conversation runner calls on a dialogue UI.</summary>
    public interface IDialogueUI
    {
        void Open();
        void Close();
        void ShowSubtitle(Subtitle subtitle);
        void HideSubtitle(Subtitle subtitle);
        void ShowResponses(Subtitle subtitle, Response[] responses, float timeout);
        void HideResponses();
    }

    /// <summary>Base of the dialogue UI components: shows and hides its controls as the runner calls it.</summary>
    public abstract class AbstractDialogueUI : MonoBehaviour, IDialogueUI
    {
        public abstract AbstractUIRoot UIRoot { get; }
        public abstract AbstractDialogueUIControls Dialogue { get; }
        public abstract AbstractUIQTEControls QTEs { get; }
        public abstract AbstractUIAlertControls Alert { get; }

        public virtual void Awake() { }

        /// <summary>Starts with everything hidden.</summary>
        public virtual void Start()
        {
            if (Dialogue != null) Dialogue.SetActive(false);
            if (QTEs != null) QTEs.SetActive(false);
            if (Alert != null) Alert.SetActive(false);
            if (UIRoot != null) UIRoot.Hide();
        }

        public virtual void Update() { }

        public virtual void Open()
        {
            if (UIRoot != null) UIRoot.Show();
            if (Dialogue != null) Dialogue.ShowPanel();
        }

        public virtual void Close()
        {
            if (Dialogue != null) Dialogue.SetActive(false);
            if (UIRoot != null && (Alert == null || !Alert.IsVisible)) UIRoot.Hide();
        }

        public virtual void ShowSubtitle(Subtitle subtitle) { SetSubtitle(subtitle, true); }

        public virtual void HideSubtitle(Subtitle subtitle) { SetSubtitle(subtitle, false); }

        /// <summary>Shows (with the subtitle's text) or hides the NPC or PC subtitle controls, by the speaker's kind.</summary>
        protected void SetSubtitle(Subtitle subtitle, bool value)
        {
            if (subtitle == null || Dialogue == null) return;
            var controls = subtitle.speakerInfo != null && subtitle.speakerInfo.IsPlayer ? Dialogue.PCSubtitle : Dialogue.NPCSubtitle;
            if (controls == null) return;
            if (value) controls.ShowSubtitle(subtitle);
            else controls.Hide();
        }

        public virtual void ShowResponses(Subtitle subtitle, Response[] responses, float timeout)
        {
            // The timeout is ignored in this stub, while the Dialogue System's AbstractDialogueUI
            // starts a timer on the response menu when the timeout is above zero.
            if (Dialogue != null) Dialogue.ShowResponses(subtitle, responses, transform);
        }

        public virtual void HideResponses()
        {
            if (Dialogue != null) Dialogue.HideResponses();
        }

        /// <summary>The continue button: tells the dialogue manager (message OnConversationContinue) to end the line.</summary>
        public virtual void OnContinue()
        {
            var manager = DialogueManager.Instance;
            if (manager != null) manager.gameObject.SendMessage("OnConversationContinue", SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>A response button was clicked (its data is the Response).</summary>
        public virtual void OnClick(object data)
        {
            var response = data as Response;
            var manager = DialogueManager.Instance;
            if (response != null && manager != null) manager.SelectResponse(response);
        }
    }

    public abstract class AbstractUIRoot
    {
        public abstract void Show();
        public abstract void Hide();
    }

    public abstract class AbstractUIControls
    {
        public abstract void SetActive(bool value);
        public void Show() { SetActive(true); }
        public void Hide() { SetActive(false); }
    }

    public abstract class AbstractUISubtitleControls : AbstractUIControls
    {
        public abstract void SetSubtitle(Subtitle subtitle);

        public virtual void ShowSubtitle(Subtitle subtitle)
        {
            SetSubtitle(subtitle);
            Show();
        }
    }

    public abstract class AbstractUIResponseMenuControls : AbstractUIControls
    {
        protected abstract void SetResponses(Subtitle subtitle, Response[] responses, Transform target);

        public virtual void ShowResponses(Subtitle subtitle, Response[] responses, Transform target)
        {
            SetResponses(subtitle, responses, target);
            Show();
        }
    }

    public abstract class AbstractDialogueUIControls : AbstractUIControls
    {
        public abstract AbstractUISubtitleControls NPCSubtitle { get; }
        public abstract AbstractUISubtitleControls PCSubtitle { get; }
        public abstract AbstractUIResponseMenuControls ResponseMenu { get; }

        public abstract void ShowPanel();

        public override void SetActive(bool value)
        {
            if (NPCSubtitle != null) NPCSubtitle.SetActive(value);
            if (PCSubtitle != null) PCSubtitle.SetActive(value);
            if (ResponseMenu != null) ResponseMenu.SetActive(value);
        }

        public virtual void ShowResponses(Subtitle subtitle, Response[] responses, Transform target)
        {
            if (ResponseMenu != null) ResponseMenu.ShowResponses(subtitle, responses, target);
        }

        public virtual void HideResponses()
        {
            if (ResponseMenu != null) ResponseMenu.Hide();
        }
    }

    public abstract class AbstractUIQTEControls : AbstractUIControls
    {
    }

    public abstract class AbstractUIAlertControls : AbstractUIControls
    {
        public abstract bool IsVisible { get; }
    }
}
