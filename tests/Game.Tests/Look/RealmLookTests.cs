/*
 * Checks how realm components on scene objects answer to the world's active realm and to the hero.
 * For NPCs this means whether the InteractiveArea is active (talkable) and whether the Sprite and
 * Shadow renderers are enabled (seen). For Duat objects, projectiles and enemies it means their
 * Duat look, damage area and shadow. Thing builds an object with the child layout these components
 * look up and activates it at once; Talkable and Seen read the results straight from those
 * children. Each change to RealmManager.ActiveRealm or to the hero is asserted with no frame in
 * between.
 */
using CrossingSouls;
using CrossingSouls.Entity;
using CrossingSouls.Entity.Enemies;
using CrossingSouls.Player;
using Tests.Enemies;
using UnityEngine;
using Xunit;
using EnemyWorld = Tests.Enemies.World;

namespace Tests.Look
{
    /// <summary>Who may be talked to, and what is seen, in the living world and in the Duat.</summary>
    public class RealmLookTests : EngineTest
    {
        // A scene object of the given realm: world position ("Shadow", "Sprite"), an "InteractiveArea" and the realm part.
        static T Thing<T>(string name, Realms realm, Vector2 at) where T : EntityRealm
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = at;
            // Both Shadow and Sprite get renderers, because Seen reads a renderer's enabled flag.
            new GameObject("Shadow", typeof(SpriteRenderer)).transform.SetParent(go.transform, false);
            new GameObject("Sprite", typeof(SpriteRenderer)).transform.SetParent(go.transform, false);
            new GameObject("InteractiveArea").transform.SetParent(go.transform, false);
            go.AddComponent<ObjectWorldPosition>();
            var part = go.AddComponent<T>();
            part.realm = realm;
            // Unlike the other builders, this one activates the object before returning it, so the
            // realm part wakes here.
            go.SetActive(true);
            return part;
        }

        static bool Talkable(EntityRealm npc) { return npc.transform.Find("InteractiveArea").gameObject.activeSelf; }

        static bool Seen(EntityRealm npc, string child = "Sprite") { return npc.transform.Find(child).GetComponent<SpriteRenderer>().enabled; }

        [Fact]
        public void NpcsCanBeTalkedToOnlyOnTheHerosLevelAndDuatOnesOnlyWhileTheWorldIsInTheDuat()
        {
            Start.StartTests.NewGame(); // Chris, living, on level 0
            var baker = Thing<NPCRealm>("Baker", Realms.Living, new Vector2(8f, 6f));
            var ghost = Thing<ActorRealm>("Ghost", Realms.Duat, new Vector2(9f, 6f));
            Engine.Frame();
            // In the living world, the living baker can be talked to. The Duat ghost can neither
            // be talked to nor has its sprite or shadow drawn.
            Assert.True(Talkable(baker));
            Assert.False(Talkable(ghost));
            Assert.False(Seen(ghost));
            Assert.False(Seen(ghost, "Shadow"));

            GameManager.RealmManager.ActiveRealm = Realms.Duat; // as a cutscene's ConnectToRealm does
            // The world being in the Duat leaves the living baker talkable, and the ghost becomes
            // talkable and drawn.
            Assert.True(Talkable(baker));
            Assert.True(Talkable(ghost));
            Assert.True(Seen(ghost) && Seen(ghost, "Shadow"));

            PlayerManager.Instance.AddAvailableCharacter("Duat", "Chris"); // a cutscene's AddCharacter
            PlayerManager.Instance.SelectCharacter(Realms.Duat, CharacterNames.Chris); // Chris's ghost takes over
            Assert.Equal(Realms.Duat, PlayerManager.ActiveCharacterRealm());
            // Once the active hero is Chris's ghost, the baker can no longer be talked to, so the
            // check depends on the hero's realm and not only the world's.
            Assert.False(Talkable(baker));
            Assert.True(Talkable(ghost));

            PlayerWorldPosition hero = PlayerManager.Instance.ActiveCharacter.Parent.PlayerWorldPosition;
            // With the hero on shadow level 1 and both NPCs on level 0, neither can be talked to.
            hero.ShadowLevel = 1; // the hero climbs a level
            Assert.False(Talkable(baker));
            Assert.False(Talkable(ghost));

            hero.ShadowLevel = 0;
            // Back on level 0 in the living world, the first state returns and the baker is still
            // drawn.
            GameManager.RealmManager.ActiveRealm = Realms.Living;
            Assert.True(Talkable(baker));
            Assert.False(Talkable(ghost));
            Assert.False(Seen(ghost));
            Assert.True(Seen(baker));
        }

        [Fact]
        public void DuatObjectsProjectilesAndEnemiesShowTheirDuatLookOnlyWhileTheWorldIsInTheDuat()
        {
            EnemyTests.Level();
            var lamp = Thing<ObjectRealm>("Lamp", Realms.Duat, Vector2.zero);
            var stone = Thing<ObjectRealm>("Stone", Realms.Living, Vector2.one);
            var orb = Thing<ProjectileRealm>("Orb", Realms.Duat, Vector2.zero);
            // The orb's look is a particle renderer material on its Sprite child. orb.Material is
            // held below to read its IsDuat value.
            orb.transform.Find("Sprite").gameObject.AddComponent<ParticleSystemRenderer>().sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            EnemyManager ghoul = EnemyTests.Enemy(EnemyWorld.Center(5, 3), 3f);
            ghoul.GetComponent<EnemyRealm>().realm = Realms.Duat;
            // A "Shinning" sprite under the ghoul's sprite, whose colour is checked in each realm.
            var shine = new GameObject("Shinning").AddComponent<SpriteRenderer>();
            shine.transform.SetParent(ghoul.ObjectWorldPosition.SpriteTransform, false);
            EnemyManager bare = EnemyTests.Enemy(EnemyWorld.Center(8, 3), 3f);   // a Duat enemy without a Shinning child
            bare.GetComponent<EnemyRealm>().realm = Realms.Duat;
            // The materials are read once, before the frame, and the same instances are checked
            // after the realm change.
            Material orbLook = orb.Material, ghoulLook = ghoul.ObjectWorldPosition.SpriteRenderer.material;
            Engine.Frame();
            Assert.False(Seen(lamp));
            Assert.True(Seen(stone));
            Assert.Equal(0f, orbLook.GetFloat("IsDuat"));
            Assert.False(Seen(orb, "Shadow"));
            Assert.Equal(0f, ghoulLook.GetFloat("IsDuat"));
            // In the living world the shine has this colour. In the Duat only its colour channels
            // change and its alpha stays 0x64.
            Assert.Equal(new Color32(0x74, 0x00, 0x54, 0x64), (Color32)shine.color);
            // In the living world the Duat ghoul has its damage area off and its shadow object
            // hidden.
            Assert.False(ghoul.DamageArea.enabled);
            Assert.False(ghoul.ObjectWorldPosition.ShadowTransform.gameObject.activeSelf);

            GameManager.RealmManager.ActiveRealm = Realms.Duat;
            Assert.True(Seen(lamp));
            // The living stone is still drawn while the world is in the Duat.
            Assert.True(Seen(stone));
            Assert.Equal(1f, orbLook.GetFloat("IsDuat"));
            Assert.True(Seen(orb, "Shadow"));
            Assert.Equal(1f, ghoulLook.GetFloat("IsDuat"));
            Assert.Equal(new Color32(0xFF, 0xFF, 0xFF, 0x64), (Color32)shine.color);
            Assert.True(ghoul.DamageArea.enabled);
            Assert.True(ghoul.ObjectWorldPosition.ShadowTransform.gameObject.activeSelf);
            // The enemy with no Shinning child still gets its damage area turned on.
            Assert.True(bare.DamageArea.enabled);
        }
    }
}
