/*
 * Checks that a scene's checkpoint state survives leaving the scene and coming back to it. It also
 * checks that the state is dropped once a scene built with a different SaveKit.SceneObjects number
 * has been entered and left; the test's name calls that a new chapter. Each test builds Street
 * through a builder that creates two checkpoints. It marks one checkpoint used by writing its
 * private field, then calls Leave so the scene is saved before the next load.
 */
using CrossingSouls;
using UnityEngine;
using Xunit;

namespace Tests.Save
{
    public class SceneObjectsTests : EngineTest
    {
        // A checkpoint as the scene file holds it: its id, not used yet.
        static AutoCheckPoint CheckPoint(string id, bool active = true)
        {
            var go = new GameObject("AutoCheckPoint " + id);
            // Kept inactive while the id is written, so the component never wakes without it; when
            // active is false the object stays asleep and registers nothing, yet can still be
            // found and restored.
            go.SetActive(false);
            var cp = go.AddComponent<AutoCheckPoint>();
            SaveKit.Set(cp, "_uniqueID", id);
            go.SetActive(active);
            return cp;
        }

        static AutoCheckPoint Find(string id)
        {
            // FindObjectsOfTypeAll also returns inactive objects, which Object.FindObjectOfType
            // skips; cp-used may be built inactive. Gives null when no id matches, and Used would
            // then fail on the cast.
            foreach (AutoCheckPoint cp in Resources.FindObjectsOfTypeAll(typeof(AutoCheckPoint)))
                if (cp.UniqueID == id) return cp;
            return null;
        }

        static bool Used(string id) { return (bool)SaveKit.Get(Find(id), "_isUsed"); }

        // The scene's objects; one may start inactive (then it registers nothing, but is still restored).
        static void Street(bool usedActive) { SaveKit.SceneObjects(1); CheckPoint("cp-used", usedActive); CheckPoint("cp-fresh"); }

        static void Leave() { GameManager.SerializedManager.SaveScene_internal(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name, Object.FindObjectOfType<SceneInfo>()); }

        [Fact]
        public void Leaving_a_scene_keeps_its_objects_state_for_the_next_visit()
        {
            SaveKit.Managers();
            SaveKit.Scene("Street", () => Street(true));
            SaveKit.Set(Find("cp-used"), "_isUsed", true);
            Leave();

            // Built inactive here, so the checkpoint cannot have marked itself used on waking.
            SaveKit.Scene("Street", () => Street(false));                 // the scene loader restores it
            Assert.True(Used("cp-used"));
            Assert.False(Used("cp-fresh"));
        }

        [Fact]
        public void A_new_chapter_forgets_the_scenes_of_the_last_one()
        {
            SaveKit.Managers();
            SaveKit.Scene("Street", () => Street(true));
            SaveKit.Set(Find("cp-used"), "_isUsed", true);
            Leave();

            SaveKit.Scene("Forest", () => SaveKit.SceneObjects(2));
            Leave();
            SaveKit.Scene("Street", () => Street(true));
            // Street's saved state did not outlive Forest's save, so the rebuilt checkpoint reads
            // unused even though it was used on the first visit.
            Assert.False(Used("cp-used"));
        }
    }
}
