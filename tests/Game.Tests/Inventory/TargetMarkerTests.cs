/*
 * Builds a hero, a target radar with a circular trigger reach, a marker prefab with three animator
 * states and two targetable props, then moves the props in and out of reach. The nearest prop in
 * reach gets a marker flagged current, and the others get markers flagged only available. A prop
 * leaving reach loses its marker, and the next prop in reach takes over as current. With no prop
 * left in reach there is no current target, and switching the radar off hides the marker and
 * clears the target.
 */
using CrossingSouls;
using CrossingSouls.Player;
using Tests.Hero;
using UnityEngine;
using Xunit;
using static Parts;

namespace Tests.Inventory
{
    /// <summary>The lock-on markers the hero's target radar puts over targetable props.</summary>
    public class TargetMarkerTests : EngineTest
    {
        /// <summary>
        /// Layer given to every prop; the radar's layer mask below is built from it.
        /// </summary>
        const int Layer = 12;

        /// <summary>
        /// Builds the prop inactive, with a shadow, a raised sprite and a small box collider, then
        /// places and activates it so that its components start with all of these in place.
        /// </summary>
        static TargetObject Prop(string name, Vector2 at)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.layer = Layer;
            Child(go, "Shadow").AddComponent<SpriteRenderer>();
            var sprite = Child(go, "Sprite");
            sprite.transform.localPosition = new Vector3(0, 0.4f, 0);
            // A 32-pixel texture at 100 pixels per unit with a bottom-centre pivot gives a
            // 0.32-unit sprite standing on the sprite child, 0.4 above the prop.
            sprite.AddComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0f), 100f);
            go.AddComponent<BoxCollider2D>().size = new Vector2(0.3f, 0.3f);
            var prop = go.AddComponent<TargetObject>();
            go.transform.position = at;
            go.SetActive(true);
            return prop;
        }

        /// <summary>
        /// Returns the animator of the marker under the prop's sprite, or null when no marker hangs
        /// there.
        /// </summary>
        static Animator Marker(TargetObject prop)
        {
            var hud = prop.transform.Find("Sprite").GetComponentInChildren<TargetHud>();
            return hud == null ? null : hud.GetComponent<Animator>();
        }

        [Fact]
        public void The_radar_marks_the_targets_in_reach_the_nearest_as_current_and_takes_the_marks_back()
        {
            HeroWorld.Game();
            HeroWorld.Map();
            var hero = HeroWorld.Hero(HeroWorld.Cell(3, 3));
            var at = hero.Parent.PlayerWorldPosition.CurrentPosition;
            var radarGo = Child(hero.Parent.gameObject, "TargetRadar");
            // The radar object stays inactive while its audio, reach, mask, hud and prefab are
            // set, and is activated only once all are in place.
            radarGo.SetActive(false);
            radarGo.AddComponent<AudioSource>();
            var reach = radarGo.AddComponent<CircleCollider2D>();
            reach.isTrigger = true;
            // With a reach radius of 3, the near prop at 1 unit and the far one at 2.5 are inside,
            // and a prop 8 units away is outside.
            reach.radius = 3f;
            var radar = radarGo.AddComponent<TargetRadar>();
            radar.targetableLayers = 1 << Layer;
            // Private fields are filled through the test's Inspector helper, since the radar
            // exposes them only as serialized data.
            Inspector.Set(radar, "radarHud", Child(radarGo, "RadarHud"));
            var marker = Engine.Prefab("TargetHud", typeof(Animator), typeof(TargetHud));
            var states = new RuntimeAnimatorController();
            // Clips of 0.3 seconds for the three states that the markers are checked in.
            foreach (var s in new[] { "Init", "Available", "Current" }) states.AddState(s, new AnimationClip { name = s, length = 0.3f });
            marker.GetComponent<Animator>().runtimeAnimatorController = states;
            Inspector.Set(radar, "targetHudPrefab", marker);
            radarGo.SetActive(true);
            radar.Init();
            var near = Prop("Can", at + new Vector2(1f, 0));
            var far = Prop("Bottle", at + new Vector2(0, 2.5f));
            Engine.Frames(2);
            // While the radar is still off, no marker is placed even with props in reach.
            Assert.Null(Marker(near));

            // Switching the radar on marks the props at once, with no frame stepped.
            radar.ToggleRadar(true);
            var nearMark = Marker(near);
            Assert.True(nearMark.gameObject.activeSelf);
            var bounds = near.transform.Find("Sprite").GetComponent<SpriteRenderer>().bounds;
            // The marker sits at the centre of the sprite's bounds, at z -5.
            Assert.Equal(new Vector3(bounds.center.x, bounds.center.y, -5), nearMark.transform.position);
            Assert.True(nearMark.GetCurrentAnimatorStateInfo(0).IsName("Init"));
            Assert.True(nearMark.GetBool("Current"));
            Assert.True(Marker(far).GetBool("Available"));
            Assert.False(Marker(far).GetBool("Current"));
            // The current target is compared by identity with the prop's world position object.
            Assert.Same(near.WorldPosition, radar.CurrentTarget.worldPosition);

            near.transform.position = at + new Vector2(8f, 0); // out of reach
            Engine.Frames(2);
            Assert.Null(Marker(near));
            Assert.False(nearMark.gameObject.activeSelf);
            Assert.Same(far.WorldPosition, radar.CurrentTarget.worldPosition);
            Assert.True(Marker(far).GetBool("Current"));

            var farMark = Marker(far);
            far.transform.position = at + new Vector2(0, 8f); // the last one leaves: no current target
            Engine.Frames(2);
            Assert.False(farMark.gameObject.activeSelf);
            Assert.Null(radar.CurrentTarget);
            near.transform.position = at + new Vector2(1f, 0); // one comes into reach with the radar on: current
            Engine.Frames(2);
            Assert.Same(near.WorldPosition, radar.CurrentTarget.worldPosition);
            nearMark = Marker(near);
            Assert.True(nearMark.GetBool("Current"));

            radar.ToggleRadar(false);
            // Switching off hides the marker at once, with no frames stepped.
            Assert.False(nearMark.gameObject.activeSelf);
            Assert.Null(radar.CurrentTarget);
        }
    }
}
