using CrossingSouls;
using CrossingSouls.TileDev;
using NodeCanvas.Framework;
using UnityEngine;
using Xunit;

namespace Tests.Enemies
{
    public class ConditionTests : EngineTest
    {
        [Fact]
        public void TheAIConditionsSeeThePlayerOnlyOnScreenOnItsLevelWithNoWallBetweenAndInsideTheirCone()
        {
            EnemyTests.Level();
            var map = World.Map(12, 6, (5, 4));
            var tiles = map.GetComponent<TileManager>();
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

            var accessible = new PlayerAccesible();
            accessible.saveAs.name = "Player";
            accessible.unityLayerMask.value = LayerMask.GetMask("Wall");
            accessible.tk2dLayer.value = "Wall";
            Assert.True(accessible.CheckCondition(enemy, bb));
            Assert.Same(hero.PlayerWorldPosition.ShadowTransform, bb.GetValue<Transform>("Player"));
            Inspector.Set(hero.PlayerWorldPosition, "_shadowLevel", 1);
            Assert.False(accessible.CheckCondition(enemy, bb));
            Inspector.Set(hero.PlayerWorldPosition, "_shadowLevel", 0);
            cam.transform.position = new Vector3(30f, 30f, -10f);
            Assert.False(accessible.CheckCondition(enemy, bb));

            // A wall tile or a solid collider between them hides the target; the raycast answer is kept for its skip time.
            var target = new GameObject("Target").transform;
            target.position = World.Center(8, 2);
            var ray = new VisualRaycastToTarget();
            ray.target.value = target;
            ray.unityLayerMask.value = LayerMask.GetMask("Wall");
            ray.tk2dLayer.value = "Wall";
            Engine.Frames(40);
            Assert.True(ray.CheckCondition(enemy, bb));
            var crate = new GameObject("Crate");
            crate.layer = LayerMask.NameToLayer("Wall");
            crate.transform.position = World.Center(6, 2);
            crate.AddComponent<BoxCollider2D>().size = Vector2.one * .5f;
            Assert.True(ray.CheckCondition(enemy, bb));
            Engine.Frames(40);
            Assert.False(ray.CheckCondition(enemy, bb));
            Object.DestroyImmediate(crate);
            Assert.False(tiles.SignOfView(World.Center(2, 4), World.Center(8, 4), 0, LayerMask.GetMask("Wall"), "Wall"));
            Assert.True(tiles.SignOfView(World.Center(2, 3), World.Center(8, 3), 0, LayerMask.GetMask("Wall"), "Wall"));

            // The cone follows the enemy's view: toward its target when it has one.
            var cone = new VisualRaycastToTargetWithinAngle();
            cone.target.value = target;
            cone.unityLayerMask.value = LayerMask.GetMask("Wall");
            cone.tk2dLayer.value = "Wall";
            var fov = new TargetWithinFOV();
            fov.target.value = target;
            fov.fieldOfVision.value = 60f;
            enemy.EnemyController.Target = hero.transform.Find("Shadow");
            hero.transform.position = World.Center(2, 5);
            Assert.False(cone.CheckCondition(enemy, bb));
            Assert.False(fov.CheckCondition(enemy, bb));
            hero.transform.position = World.Center(9, 2);
            Assert.True(cone.CheckCondition(enemy, bb));
            Assert.True(fov.CheckCondition(enemy, bb));
        }

        [Fact]
        public void ARandomTileIsAFloorTileOnTheRingAtItsDistance()
        {
            World.Playing();
            var walls = new System.Collections.Generic.List<(int, int)>();
            for (int x = 0; x < 9; x++) { walls.Add((x, 0)); walls.Add((x, 4)); }
            World.Map(9, 9, walls.ToArray());
            for (int i = 0; i < 20; i++)
            {
                var tile = Tk2dPhysics.GetRandomTile(World.Center(4, 2), 2, 0);
                Assert.Equal(TileType.Floor, tile.GetTileType(0));
                Assert.True(tile.X == 2 || tile.X == 6, tile.X + "," + tile.Y);
                Assert.InRange(tile.Y, 1, 3);
            }
        }
    }
}
