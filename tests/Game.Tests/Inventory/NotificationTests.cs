/*
 * Covers the HUD's action prompt and event toasts. Thing is a bare IInteractuable whose priority
 * the prompt reads and whose canInteract it sets to mark the object it serves. The first test has
 * the prompt serve the highest-priority requester, update its text and optional icon, ignore hides
 * from objects it isn't serving, slide its panel out by its own width and refuse requests while
 * the scene fades. The second has toasts stack downward by the prefab's height and leave after
 * five seconds while the rest move up, with a sixth pushing out the oldest.
 */
using CrossingSouls;
using CrossingSouls.HUD;
using CrossingSouls.HUD.Notifications;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Inventory
{
    /// <summary>The HUD's action prompt and event toasts.</summary>
    public class NotificationTests : EngineTest
    {
        /// <summary>
        /// The trigger methods are empty because the prompt is called directly here, not through
        /// physics.
        /// </summary>
        class Thing : IInteractuable
        {
            public int priority { get; set; }
            public bool canInteract { get; set; }
            public void OnTriggerEnter2D(Collider2D other) { }
            public void OnTriggerStay2D(Collider2D other) { }
            public void OnTriggerExit2D(Collider2D other) { }
        }

        [Fact]
        public void The_action_prompt_serves_the_highest_priority_object_slides_in_and_out_and_waits_out_a_fade()
        {
            Save.SaveKit.Managers();
            var prompt = HUDController.ActionNotification;
            // A panel width of 100 makes the slide positions checkable: x is 0 when shown and 100
            // when hidden.
            var panel = ((GameObject)Inspector.Get(prompt, "panel")).GetComponent<RectTransform>();
            panel.sizeDelta = new Vector2(100, 20);
            var text = (Text)Inspector.Get(prompt, "actionText");
            var icon = (Image)Inspector.Get(prompt, "iconImage");
            Thing door = new Thing { priority = 1 }, box = new Thing { priority = 0 }, npc = new Thing { priority = 2 };

            // The door, at priority 1, takes the empty prompt and shows "_Open".
            prompt.ShowNotification(door, InputImageController.InputImageType.Interact, ActionText.Open);
            Assert.True(door.canInteract);
            Assert.Equal("_Open", text.text);
            Engine.Frames(70);
            Assert.Equal(0f, panel.anchoredPosition.x, 2);
            // The box's priority 0 is below the door's, so its request is refused.
            prompt.ShowNotification(box, InputImageController.InputImageType.Interact, ActionText.Push);
            Assert.False(box.canInteract);
            // The object already served may change the text.
            prompt.ShowNotification(door, InputImageController.InputImageType.Interact, ActionText.Close);
            Assert.Equal("_Close", text.text);
            var face = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
            // The npc, at priority 2, takes the prompt from the door, and its face sprite appears
            // in the icon.
            prompt.ShowNotification(npc, InputImageController.InputImageType.Interact, ActionText.Observe, face);
            Assert.False(door.canInteract);
            Assert.True(npc.canInteract);
            Assert.Equal("_Observe", text.text);
            Assert.True(icon.gameObject.activeSelf);
            Assert.Same(face, icon.sprite);

            prompt.HideNotification(door); // not the one shown
            Assert.True(npc.canInteract);
            Engine.Frames(70);
            // Once the served npc hides, 20 frames slide the panel to x 100, its full width.
            prompt.HideNotification(npc);
            Assert.False(npc.canInteract);
            Engine.Frames(20);
            Assert.Equal(100f, panel.anchoredPosition.x, 2);

            // While the scene is fading, even an idle prompt refuses the request.
            GameManager.SceneController.isFading = true;
            prompt.ShowNotification(box, InputImageController.InputImageType.Interact, ActionText.Push);
            Assert.False(box.canInteract);
        }

        [Fact]
        public void Toasts_stack_down_slide_in_go_after_five_seconds_and_the_oldest_makes_room_for_a_sixth()
        {
            Boot.Prepare();
            var ev = HUDController.EventNotification;
            // A toast height of 18 sets the spacing between rows.
            ev.notificationPrefab.sizeDelta = new Vector2(120, 18);
            ev.ShowSaveNotification();
            Engine.Frames(120);
            ev.ShowDiaryNotification();
            Engine.Frames(60);        // 3 s after the first
            var first = (RectTransform)ev.panel.GetChild(0);
            var second = (RectTransform)ev.panel.GetChild(1);
            // The first toast sits at the top and the second 18 below it.
            Assert.Equal(new Vector2(0, 0), first.anchoredPosition);
            Assert.Equal(new Vector2(0, -18), second.anchoredPosition);
            Assert.Equal("_GameSaved", first.Find("Panel/Text").GetComponent<Text>().text);
            Assert.Same(ev.saveIcon, first.Find("Panel/Image").GetComponent<Image>().sprite);

            Engine.Frames(60 * 2 + 30); // 5.5 s: the first slides out, the second moves up
            // At 5.5 s the first toast is sliding out to the right, past x 60.
            Assert.True(first.anchoredPosition.x > 60f);
            Engine.Frames(24);
            // After 24 more frames it has been destroyed, which Unity's == null detects, and the
            // second has moved up to 0.
            Assert.True(first == null);
            Assert.Equal(new Vector2(0, 0), second.anchoredPosition);
            Engine.Frames(60 * 2);    // the second's five seconds are over too
            Assert.Equal(0, ev.panel.childCount);

            // Five profile toasts fill the panel; the sixth removes the oldest, leaving five with
            // the last at y = -18 × 4 = -72.
            for (int i = 0; i < 5; i++) ev.ShowProfileNotification();
            Engine.Frames(60);
            var oldest = ev.panel.GetChild(0);
            ev.ShowProfileNotification();
            Engine.Frames(60);
            Assert.True(oldest == null);
            Assert.Equal(5, ev.panel.childCount);
            Assert.Equal(-18f * 4, ((RectTransform)ev.panel.GetChild(4)).anchoredPosition.y, 1);
        }
    }
}
