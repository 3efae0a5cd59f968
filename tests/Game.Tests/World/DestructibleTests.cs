/*
 * Tests breakable props. Prop builds a DestructibleObject with the children named in its summary
 * and an empty debris list. Attack makes an attack whose attacker carries a chosen tag and level.
 * The first test sends TakeDamage messages and follows the Animator's State and Destroy
 * parameters, then checks that the DestructibleAction and QuestObjective reactions fire once after
 * an enable toggle. The second test checks that DestroyProp plays its clip on a one-shot source in
 * the Objects mixer group and removes its object only after destructionTime.
 */
using System;
using CrossingSouls;
using CrossingSouls.Combat;
using UnityEngine;
using UnityEngine.Events;
using Xunit;
using static Tests.World.WorldKit;

namespace Tests.World
{
    public class DestructibleTests : EngineTest
    {
        /// <summary>A breakable prop as its prefab holds it: "Sprite", "Shadow", "Collider", "SFX/Audio FX".</summary>
        static DestructibleObject Prop(int hits)
        {
            GameObject go = Placed("Vase", Vector2.zero, new Vector2(1, 1));
            var sprite = new GameObject("Sprite");
            sprite.AddComponent<SpriteRenderer>().sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            sprite.transform.SetParent(go.transform, false);
            new GameObject("Collider").AddComponent<BoxCollider2D>().transform.SetParent(go.transform, false);
            var sfx = new GameObject("SFX");
            sfx.transform.SetParent(go.transform, false);
            var fx = new GameObject("Audio FX");
            fx.AddComponent<AudioSource>();
            fx.transform.SetParent(sfx.transform, false);
            go.AddComponent<Animator>();
            var prop = go.AddComponent<DestructibleObject>();
            Set(prop, "hitsToDestroy", hits);
            // An empty array of the non-public nested HitDebris type, made by reflection, so the
            // prop has no debris sets.
            Set(prop, "hitDebris", Array.CreateInstance(typeof(DestructibleObject).GetNestedType("HitDebris", System.Reflection.BindingFlags.NonPublic), 0));
            return prop;
        }

        static AttackInfo Attack(string tag, int level = 0)
        {
            // The attacker stands away from the prop, at the given level, and its tag decides how
            // the prop treats the hit.
            GameObject go = Placed("Attacker", new Vector2(20, 20), new Vector2(0.1f, 0.1f), level);
            go.tag = tag;
            go.SetActive(true);
            var attack = new AttackInfo();
            attack.ConfigureAttack(go.GetComponent<ObjectWorldPosition>(), Vector2.right);
            return attack;
        }

        [Fact]
        public void Prop_breaks_after_its_hits_and_its_reactions_fire_even_after_a_toggle()
        {
            GameState(GameManager.States.Playing);
            var prop = Prop(2);
            int reacted = 0;
            string quest = null;
            var reaction = prop.gameObject.AddComponent<DestructibleAction>();
            reaction.action = new UnityEvent();
            reaction.action.AddListener(() => reacted++);
            prop.gameObject.AddComponent<QuestObjective>().UpdateQuest += q => quest = q;
            Set(prop.GetComponent<QuestObjective>(), "questName", "Break the vases");
            prop.gameObject.SetActive(true);
            Engine.Frame();
            // Disabled and re-enabled before any hit, so the reactions below are shown to survive
            // a toggle.
            prop.enabled = false;
            prop.enabled = true;
            var animator = prop.GetComponent<Animator>();

            // The same attack is sent twice, then an Enemy attack, then a Player attack from level
            // 2.
            var first = Attack("Player");
            prop.gameObject.SendMessageUpwards("TakeDamage", first);
            prop.gameObject.SendMessageUpwards("TakeDamage", first);
            prop.gameObject.SendMessageUpwards("TakeDamage", Attack("Enemy"));
            prop.gameObject.SendMessageUpwards("TakeDamage", Attack("Player", 2));
            // State counts accepted hits: only one of those four messages counts.
            Assert.Equal(1, animator.GetInteger("State"));

            prop.gameObject.SendMessageUpwards("TakeDamage", Attack("Projectile"));
            // The projectile hit brings State to 2, equal to hitsToDestroy, and sets Destroy.
            Assert.Equal(2, animator.GetInteger("State"));
            Assert.True(animator.GetBool("Destroy"));
            Engine.Frames(30);
            // Thirty frames after breaking, the action has fired exactly once and the quest name
            // was passed on.
            Assert.Equal(1, reacted);
            Assert.Equal("Break the vases", quest);
            Assert.True(prop.UnableToTarget);
            Assert.False(prop.transform.Find("Shadow").gameObject.activeSelf);
        }
    
        [Fact]
        public void Prop_destroyed_by_its_hook_plays_its_sound_and_goes_after_its_time()
        {
            GameState(GameManager.States.Playing);
            // Built inactive so the private fields are set before DestroyProp first runs.
            var go = new GameObject("Crate");
            go.SetActive(false);
            var sprite = new GameObject("Sprite");
            sprite.AddComponent<SpriteRenderer>().sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            sprite.transform.SetParent(go.transform, false);
            var prop = go.AddComponent<DestroyProp>();
            var clip = new AudioClip();
            Set(prop, "destructionTime", 1f);
            Set(prop, "destructionClip", clip);
            go.SetActive(true);

            // Calls the destruction hook directly, without any hit.
            prop.Destroy();
            // The clip plays on a separate object found by its name.
            var shot = GameObject.Find("One Shot Clip");
            Assert.Same(clip, shot.GetComponent<AudioSource>().clip);
            Assert.Equal("Objects", shot.GetComponent<AudioSource>().outputAudioMixerGroup.name);
            // With destructionTime at 1 s, 30 frames (half a second at 60 per second) leave the
            // crate in place.
            Engine.Frames(30);
            Assert.False(go == null);
            Engine.Frames(40);
            // After 70 frames in all (about 1.17 s) the crate is gone.
            Assert.True(go == null);
        }
    }
}
