/*
 * Checks how the cutscene window's response menu behaves with three choices. The buttons link up
 * and down in a loop, and the selected one takes the selection colour, sound and accept-key icon.
 * While choices are shown, the input module's submit action is the dialogue accept option; after a
 * choice it returns to continue. The input image controller and the button template are set up
 * while inactive, so their settings are in place when they enable. Each response's Lua script
 * writes a different value to Pick, so the chosen answer can be read back.
 */
using System.Linq;
using Candlelight.UI;
using CrossingSouls;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Tests.Dialogue.DialogueKit;

namespace Tests.Dialogue
{
    public class ResponseButtonTests : EngineTest
    {
        [Fact]
        public void Response_buttons_wrap_around_take_the_selection_look_and_answer_on_the_dialogue_accept_key()
        {
            Game(GameManager.States.InGameCutscene);
            var images = ScriptableObject.CreateInstance<InputImageObject>();
            images.AcceptDialogueOption = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero);
            var iconsGo = new GameObject("InputImageController");
            // The controller must have its qwerty images and both HyperTextStyles assigned before
            // it enables, since the accept icon comes from these images.
            iconsGo.SetActive(false);
            var icons = iconsGo.AddComponent<InputImageController>();
            icons.desktopImages_qwerty = images;
            icons.crossingSoulsStyle = ScriptableObject.CreateInstance<HyperTextStyles>();
            icons.desktopStyle_qwerty = ScriptableObject.CreateInstance<HyperTextStyles>();
            iconsGo.SetActive(true);

            var ui = Window<CSUICutsceneDialogue>();
            var template = ui.dialogue.responseMenu.buttonTemplate.gameObject;
            // The template is disabled while the style and its child Icon are added. The buttons
            // built from it carry the style, with the select and deselect colours, sounds and the
            // accept-option icon type.
            template.SetActive(false);
            var icon = new GameObject("Icon");
            icon.transform.SetParent(template.transform, false);
            icon.AddComponent<Image>();
            var style = template.AddComponent<UnityUIResponseButtonStyle>();
            style.audioSource = template.AddComponent<AudioSource>();
            style.onSelectAudioClip = new AudioClip();
            style.onSubmitAudioClip = new AudioClip();
            style.onSelectColor = Color.yellow;
            style.onDeselectColor = Color.white;
            style.action = InputImageController.InputImageType.AcceptDialogueOption;
            template.SetActive(true);
            DialogueManager.UseDialogueUI(ui.gameObject);

            var db = Database("Choices");
            var c = Conversation(db, 80, "Test/Choose");
            // One NPC question followed by three answers, each of which sets Pick to its own
            // colour name.
            Entry(c, 1, 2, "Which one?", 0);
            Entry(c, 2, 1, "Red", 1).userScript = "Variable[\"Pick\"] = \"red\"";
            Entry(c, 3, 1, "Green", 1).userScript = "Variable[\"Pick\"] = \"green\"";
            Entry(c, 4, 1, "Blue", 1).userScript = "Variable[\"Pick\"] = \"blue\"";
            DialogueManager.AddDatabase(db);

            DialogueManager.StartConversation("Test/Choose");
            Engine.Frames(3);
            // This press moves past the question to the response menu, whose buttons are then read
            // from instantiatedButtons.
            PressContinue();
            var buttons = ui.dialogue.responseMenu.instantiatedButtons.Select(b => b.GetComponent<Button>()).ToArray();
            Assert.Equal(3, buttons.Length);
            // Up from the first button goes to the last, and down from the last goes to the first,
            // so navigation wraps both ways.
            Assert.Same(buttons[2], buttons[0].navigation.selectOnUp);
            Assert.Same(buttons[0], buttons[2].navigation.selectOnDown);
            Assert.Same(buttons[0].gameObject, EventSystem.current.currentSelectedGameObject);

            var first = buttons[0].GetComponent<UnityUIResponseButtonStyle>();
            // Only the selected first button has the select colour, a fully opaque accept-key icon
            // and the select sound loaded.
            Assert.Equal(Color.yellow, buttons[0].GetComponentInChildren<Text>().color);
            Assert.Equal(Color.white, buttons[1].GetComponentInChildren<Text>().color);
            Assert.Equal(1f, buttons[0].transform.Find("Icon").GetComponent<Image>().color.a);
            Assert.Same(images.AcceptDialogueOption, buttons[0].transform.Find("Icon").GetComponent<Image>().sprite);
            Assert.Same(style.onSelectAudioClip, first.audioSource.clip);
            Assert.Same(GameManager.InputDeviceController.DialogueInputProfile.AcceptOption, GameManager.IncontrolInputModule.SubmitAction);

            // Moving the selection to Green restores the first button's deselect colour. Space is
            // held for one frame and released on the next to submit the choice, after which Pick
            // reads green and the submit action is back to Continue.
            EventSystem.current.SetSelectedGameObject(buttons[1].gameObject);
            Assert.Equal(Color.white, buttons[0].GetComponentInChildren<Text>().color);
            Engine.SetKey(KeyCode.Space, true);
            Engine.Frame();
            Engine.SetKey(KeyCode.Space, false);
            Engine.Frame();
            Assert.Equal("green", DialogueLua.GetVariable("Pick").asString);
            Assert.Same(GameManager.InputDeviceController.DialogueInputProfile.Continue, GameManager.IncontrolInputModule.SubmitAction);
        }
    }
}
