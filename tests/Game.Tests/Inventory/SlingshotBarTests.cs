/*
 * Checks the timing bar that the hero's slingshot canvas shows while hooked to a slingshot. The
 * pointer sweeps from the left end to the right end of the bar in one second, and leaving the
 * slingshot hides the bar. When hooked again, a Space press near the bar's mark freezes the
 * pointer and starts the slingshot flight. The flight distance is then the full gap from takeoff
 * to landing.
 */
using CrossingSouls;
using CrossingSouls.Player;
using Tests.Hero;
using UnityEngine;
using Xunit;
using static Parts;

namespace Tests.Inventory
{
    /// <summary>Charlie's slingshot timing bar.</summary>
    public class SlingshotBarTests : EngineTest
    {
        [Fact]
        public void Hooked_to_a_slingshot_the_bar_swings_and_a_press_near_the_mark_launches_the_full_distance()
        {
            HeroWorld.Game();
            HeroWorld.Map();
            var charlie = HeroWorld.Hero(HeroWorld.Cell(3, 3), CharacterNames.Charlie);
            var controller = (CharlieController)charlie.CharacterController;
            var hook = charlie.transform.Find("Sprite/Slingshot Canvas").GetComponent<CharlieHook>();
            // One frame lets the hook settle, and its panel is hidden before any slingshot is
            // hooked.
            Engine.Frame();
            Assert.False(hook.panel.gameObject.activeSelf);
            // The slingshot's data as its Start leaves it (its totems and ropes are another job's).
            var go = new GameObject("Slingshot");
            // Kept inactive, so no callback of the new object runs while its fields are filled in
            // by hand.
            go.SetActive(false);
            var slingshot = go.AddComponent<Slingshot>();
            // A pointer speed of 1 gives one sweep per second, which the checks after 30 and 60
            // frames rely on, being half a second and a second by the comments below.
            slingshot.pointerSpeed = 1f;
            slingshot.takeoffPosition = HeroWorld.Cell(3, 3);
            slingshot.landingPosition = Child(go, "LandingPosition").transform;
            // Takeoff at column 3 and landing at column 8 are five cells apart, which is the 5 * T
            // distance checked at the end.
            slingshot.landingPosition.position = HeroWorld.Cell(8, 3);

            controller.HookToSlingshot(slingshot);
            Assert.True(hook.panel.gameObject.activeSelf);
            // A freshly hooked pointer starts at the bar's left end, below -120.
            Assert.True(hook.pointer.anchoredPosition.x < -120f);
            Engine.Frames(30);
            Assert.InRange(hook.pointer.anchoredPosition.x, -10f, 10f); // half-way after half a second
            Engine.Frames(30);
            Assert.True(hook.pointer.anchoredPosition.x > 115f);         // at the far end after a second
            controller.LeaveSlingshot();
            Assert.False(hook.panel.gameObject.activeSelf);

            controller.HookToSlingshot(slingshot);
            // The mark is placed somewhere along the bar on each hook, so the test reads it
            // instead of assuming a spot.
            float mark = hook.slider.anchoredPosition.x;
            Assert.InRange(mark, -126f, 126f);
            // Steps frames until the pointer is within 10 units of the mark, giving up after 240
            // frames so that a pointer that never gets there cannot hang the test.
            for (int i = 0; i < 240 && Mathf.Abs(hook.pointer.anchoredPosition.x - mark) > 10f; i++) Engine.Frame();
            // Space is held for exactly one frame, so that the press is read once.
            Engine.SetKey(KeyCode.Space, true);
            Engine.Frame();
            Engine.SetKey(KeyCode.Space, false);
            float stopped = hook.pointer.anchoredPosition.x;
            Engine.Frames(5);
            Assert.Equal(stopped, hook.pointer.anchoredPosition.x); // the press stops the pointer
            // The 32-unit allowance leaves room for the pointer moving on during the press frame.
            Assert.True(Mathf.Abs(stopped - mark) < 32f);
            Assert.True(controller.Slingshooting);
            Assert.Equal(5 * HeroWorld.T, (float)Inspector.Get(controller, "_slingshotDistance"), 3);
        }
    }
}
