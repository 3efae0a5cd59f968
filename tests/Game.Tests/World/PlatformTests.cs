/*
 * Checks how platforms change the tile map and react to the hero, on a 12x12 lake whose ground
 * layer is water and whose two upper layers are empty. Raft returns each platform inactive, so a
 * test can set fields by reflection before activation runs its setup. Each test then reads tile
 * ids back from the TileManager, with positions given as multiples of the tile size T.
 */
using CrossingSouls;
using CrossingSouls.HazardsV2;
using UnityEngine;
using Xunit;
using static Tests.World.WorldKit;
using Object = UnityEngine.Object;

namespace Tests.World
{
    /// <summary>Platforms over water: they write a floor over the water (level 1) and a wall under it (level 0).</summary>
    public class PlatformTests : EngineTest
    {
        /// <summary>
        /// A position of n * T lands on tile n, as the box's wall at (5, 5) shows.
        /// </summary>
        const float T = 0.64f;
        const int Water = 2, Wood = 47, Wall = 51;

        static CrossingSouls.TileDev.TileManager Lake() { return Tiles(12, 12, 3, l => l == 0 ? Water : -1); }

        static T Raft<T>(Vector2 at, params string[] states) where T : Platform
        {
            // The kinematic body lets the InteractiveArea child's trigger messages reach the
            // platform on the root; level 1 is the layer its floor is written to.
            GameObject go = Body(Placed("Raft", at, Vector2.one, 1));
            // Drops the root trigger box that Placed adds, so the child InteractiveArea is the
            // raft's only trigger.
            Object.DestroyImmediate(go.GetComponent<BoxCollider2D>());
            go.AddComponent<AudioSource>();
            Drawn(Child(go, "Sprite"));
            Child(go, "InteractiveArea", true, typeof(BoxCollider2D)).GetComponent<BoxCollider2D>().isTrigger = true;
            Animated(go, 1f, states);
            var raft = go.AddComponent<T>();
            Set(raft, "floorType", Platform.FloorTileType.Wood);
            Set(raft, "size", Platform.Sizes._2x2);
            return raft;
        }

        [Fact]
        public void Living_platform_floors_water_and_sinks_under_a_hero()
        {
            GameState(GameManager.States.Playing);
            var tiles = Lake();
            var hero = MakeHero(new Vector2(7, 7), level: 1);
            var raft = Raft<LivingPlatform>(new Vector2(5 * T, 5 * T), "Idle", "OverPlatform");
            var animator = raft.GetComponent<Animator>();
            // OverPlatform follows the bool of that name both ways, so the current state shows
            // what the platform requests.
            animator.runtimeAnimatorController.AddTransition("Idle", "OverPlatform", "OverPlatform", true);
            animator.runtimeAnimatorController.AddTransition("OverPlatform", "Idle", "OverPlatform", false);
            raft.wouldSink = true;
            Set(raft, "destructionDelay", 0.5f);
            Set(raft, "reapearDelay", 0.5f);
            // Activation writes tiles before any frame runs: on layer 1, Wood at (4, 5) but not at
            // (6, 5); on layer 0, Wall at (5, 3) while (6, 4) keeps its water.
            raft.gameObject.SetActive(true);
            Assert.Equal(Wood, tiles.GetTile(4, 5).GetID(1));
            Assert.Equal(Wall, tiles.GetTile(5, 3).GetID(0));
            Assert.Equal(-1, tiles.GetTile(6, 5).GetID(1));
            Assert.Equal(Water, tiles.GetTile(6, 4).GetID(0));

            MoveHero(hero, new Vector2(5 * T, 5 * T));
            Engine.Frames(3);
            Assert.True(animator.GetBool("OverPlatform"));
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("OverPlatform"));
            // With destructionDelay at 0.5, Destroy is still unset after 23 frames and set by 38;
            // the next 30 frames cover reapearDelay.
            Engine.Frames(20);
            Assert.False(animator.GetBool("Destroy"));
            Engine.Frames(15);
            Assert.True(animator.GetBool("Destroy"));
            Engine.Frames(30);
            Assert.True(animator.GetBool("Reappear"));
            Assert.False(animator.GetBool("OverPlatform"));
        }

        [Fact]
        public void Duat_platform_floors_the_water_only_for_a_duat_hero()
        {
            GameState(GameManager.States.Playing);
            var tiles = Lake();
            var hero = MakeHero(new Vector2(7, 7), Realms.Duat, 1);
            var duat = Raft<DuatPlatform>(new Vector2(3 * T, 3 * T), "Idle");
            duat.gameObject.SetActive(true);
            Engine.Frame();
            Assert.True(duat.GetComponent<Animator>().GetBool("Appear"));
            Assert.Equal(Wood, tiles.GetTile(2, 2).GetID(1));

            // The second platform activates for a Living hero, so it writes nothing: (8, 8) stays
            // empty and (8, 7) stays water.
            hero.Realm = Realms.Living;
            var living = Raft<DuatPlatform>(new Vector2(9 * T, 9 * T), "Idle");
            living.gameObject.SetActive(true);
            Engine.Frame();
            Assert.Equal(-1, tiles.GetTile(8, 8).GetID(1));
            Assert.Equal(Water, tiles.GetTile(8, 7).GetID(0));
        }

        [Fact]
        public void Pushed_box_moves_its_wall_and_a_hazard_breaks_it()
        {
            GameState(GameManager.States.Playing);
            PlayerInput();
            Hud();
            var tiles = Tiles(12, 12, 4, l => l == 0 ? 0 : -1);
            MakeHero(new Vector2(4.5f * T, 5.5f * T));

            GameObject box = Placed("Box", new Vector2(5 * T, 5 * T), Vector2.one * 0.6f);
            GameObject sprite = Child(box, "Sprite");
            Child(box, "InteractiveArea", true, typeof(BoxCollider2D)).GetComponent<BoxCollider2D>().isTrigger = true;
            Child(box, "SFX", true, typeof(AudioSource));
            var pushable = box.AddComponent<PushableObject>();
            Set(pushable, "_type", PushableObject.PushableType.Single);
            // A Single box writes Wall under itself on layer 0 and this id two rows up on layer 2:
            // tile (5, 5) gives Wall at (5, 5) and 7 at (5, 7).
            Set(pushable, "_topTyleID", 7);
            Set(pushable, "destroyFxPrefab", new GameObject("Dust"));
            box.SetActive(true);
            Engine.Frame();
            Assert.Equal(Wall, tiles.GetTile(5, 5).GetID(0));
            Assert.Equal(7, tiles.GetTile(5, 7).GetID(2));

            // Pushing one tile right moves the box from 5T to 6T and carries both tiles along,
            // putting the layer's 0 back where the wall was.
            pushable.MoveDistance(1, 0, ViewingDirections.Right);
            Engine.Frames(50);
            Assert.Equal(6 * T, box.transform.position.x, 3);
            Assert.Equal(0, tiles.GetTile(5, 5).GetID(0));
            Assert.Equal(Wall, tiles.GetTile(6, 5).GetID(0));
            Assert.Equal(7, tiles.GetTile(6, 7).GetID(2));

            GameObject hazard = Placed("Saw", new Vector2(9, 9), Vector2.one * 0.1f);
            hazard.tag = "Hazard";
            hazard.SetActive(true);
            // No frame runs before the asserts, so TakeDamage itself hides the sprite and clears
            // both tiles.
            box.SendMessage("TakeDamage", new CrossingSouls.Combat.AttackInfo(hazard.GetComponent<ObjectWorldPosition>(), 1f));
            Assert.False(sprite.activeSelf);
            Assert.Equal(0, tiles.GetTile(6, 5).GetID(0));
            Assert.Equal(-1, tiles.GetTile(6, 7).GetID(2));
            Engine.Frames(40);
            // Unity's == reports a destroyed object as null.
            Assert.True(box == null);
        }
    }
}
