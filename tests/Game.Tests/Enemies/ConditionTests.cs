/*
 * Checks the two sight conditions that enemies use to find the player. The map has a wall tile at
 * (5,4), a camera sits over the enemy, and the enemy is given a sprite. PlayerAccesible answers
 * false when the hero's shadow level is raised and when the camera is moved away; on success it
 * saves the hero's shadow transform to the blackboard. VisualRaycastToTarget keeps its last answer
 * for a time before casting again.
 */
using CrossingSouls.TileDev;
using NodeCanvas.Framework;
using UnityEngine;
using Xunit;

namespace Tests.Enemies
{
    public class ConditionTests : EngineTest
    {
        [Fact]
        public void TheAIConditionsSeeThePlayerOnlyOnScreenOnItsLevelWithNoWallBetween()
        {
            EnemyTests.Level();
            var tiles = World.Map(12, 6, (5, 4)).GetComponent<TileManager>();
            var enemy = EnemyTests.Enemy(World.Center(2, 2), 3f);
            enemy.transform.Find("Sprite").GetComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(16, 16), new Rect(0, 0, 16, 16), new Vector2(.5f, 0f));
            var hero = Tests.World.WorldKit.MakeHero(World.Center(4, 2));
            var cam = new GameObject("Main Camera").AddComponent<Camera>();
            cam.orthographic = true;
            cam.orthographicSize = 3f;
            cam.transform.position = new Vector3(World.Center(2, 2).x, World.Center(2, 2).y, -10f);
            var bb = enemy.GetComponent<Blackboard>();
            bb.AddVariable("Player", typeof(Transform));
            Engine.Frame();

            int walls = LayerMask.GetMask("Wall");
            var accessible = new PlayerAccesible { saveAs = { name = "Player" }, unityLayerMask = { value = walls }, tk2dLayer = { value = "Wall" } };
            Assert.True(accessible.CheckCondition(enemy, bb));
            // On success the condition writes the hero's shadow transform into the Player
            // variable.
            Assert.Same(hero.PlayerWorldPosition.ShadowTransform, bb.GetValue<Transform>("Player"));
            Inspector.Set(hero.PlayerWorldPosition, "_shadowLevel", 1);
            Assert.False(accessible.CheckCondition(enemy, bb));
            Inspector.Set(hero.PlayerWorldPosition, "_shadowLevel", 0);
            cam.transform.position = new Vector3(30f, 30f, -10f);
            // With the camera far away the hero is off screen, and the answer is false.
            Assert.False(accessible.CheckCondition(enemy, bb));

            // A wall tile or a solid collider between them hides the target; the raycast answer is kept for its skip time.
            var target = new GameObject("Target").transform;
            target.position = World.Center(8, 2);
            var ray = new VisualRaycastToTarget { target = { value = target }, unityLayerMask = { value = walls }, tk2dLayer = { value = "Wall" } };
            Engine.Frames(40);
            // Nothing lies between the enemy and the target yet, so the ray answers true.
            Assert.True(ray.CheckCondition(enemy, bb));
            var crate = Tests.World.WorldKit.Placed("Crate", World.Center(6, 2), Vector2.one * .5f);
            crate.layer = LayerMask.NameToLayer("Wall");
            crate.GetComponent<BoxCollider2D>().isTrigger = false;
            crate.SetActive(true);
            // Straight after the crate is placed, the kept answer is still given.
            Assert.True(ray.CheckCondition(enemy, bb));
            Engine.Frames(40);
            // After 40 frames a new raycast hits the crate on the Wall layer.
            Assert.False(ray.CheckCondition(enemy, bb));
            Object.DestroyImmediate(crate);
            // The wall tile at (5,4) lies on row 4 between columns 2 and 8, so sight along that
            // row at level 0 fails.
            Assert.False(tiles.SignOfView(World.Center(2, 4), World.Center(8, 4), 0, walls, "Wall"));

        }
    }
}
