/*
 * Exercises SfxArea and SnapshotTransition with real 2D trigger contacts. Movers carry a trigger
 * collider and a kinematic body and start at (10, 10), well outside a 2 by 2 zone at the origin.
 * MoveTo places one and waits three frames for the physics step to report entry or exit. SfxZone
 * builds the area with its clip and unique ID before enabling it. The second test rebuilds the
 * same scene around the save manager to check a one-time sound.
 */
using CrossingSouls;
using CrossingSouls.Audio;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace Tests.AudioJobs
{
    /// <summary>The audio zones of a level: a one-shot SFX area and a mixer snapshot zone.</summary>
    public class ZoneTests : EngineTest
    {
        // A collider on the given layer and tag, with a body so the engine sends it trigger messages.
        static GameObject Mover(string tag, string layer)
        {
            var go = new GameObject(tag + " " + layer);
            go.tag = tag;
            go.layer = LayerMask.NameToLayer(layer);
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            go.AddComponent<Rigidbody2D>().isKinematic = true;
            go.transform.position = new Vector3(10, 10, 0);
            return go;
        }

        static GameObject Zone(params System.Type[] types)
        {
            var go = new GameObject("Zone", types);
            go.GetComponent<BoxCollider2D>().isTrigger = true;
            go.GetComponent<BoxCollider2D>().size = new Vector2(2, 2);
            return go;
        }

        static void MoveTo(GameObject go, Vector3 at)
        {
            go.transform.position = at;
            Engine.Frames(3);
        }

        static AudioSource SfxZone()
        {
            // Layer 9 is named here so that NameToLayer("InteractiveArea") in Mover resolves to a
            // real layer instead of -1.
            LayerMask.SetLayerName(9, "InteractiveArea");
            var zone = Zone(typeof(BoxCollider2D), typeof(AudioSource));
            // The zone stays inactive until the ID and clip are set, so the area starts with both.
            zone.SetActive(false);
            var area = zone.AddComponent<SfxArea>();
            Inspector.Set(area, "_uniqueID", "sfx-area-1");
            area.Sfx = AudioClip.Create("Thunder", 44100, 1, 44100, false);
            zone.SetActive(true);
            return zone.GetComponent<AudioSource>();
        }

        [Fact]
        public void SfxAreaPlaysItsClipEachTimeThePlayerEnters()
        {
            var source = SfxZone();
            var other = Mover("Untagged", "Default");
            var player = Mover("Player", "InteractiveArea");
            Engine.Frame();
            Assert.False(source.isPlaying);

            MoveTo(other, Vector3.zero); // not the player's interactive area
            Assert.False(source.isPlaying);

            MoveTo(player, Vector3.zero);
            Assert.True(source.isPlaying);
            Assert.Equal("Thunder", source.clip.name);

            // The source is stopped by hand so any restart would show; the next move keeps the
            // player inside the zone.
            source.Stop();
            MoveTo(player, Vector3.zero);
            Assert.False(source.isPlaying); // not again while it stays
            MoveTo(player, new Vector3(10, 10, 0));
            MoveTo(player, Vector3.zero);
            Assert.True(source.isPlaying); // again on the next entry, as it is not a one-time sound
        }

        [Fact]
        public void SfxAreaPlayedBeforeStaysSilentOnTheNextVisit()
        {
            Tests.Save.SaveKit.Managers();
            AudioSource source = null;
            // The scene body runs on each build, giving both builds an identical area with the
            // same unique ID and oneTimeSFX set.
            Tests.Save.SaveKit.Scene("Street", () => { Tests.Save.SaveKit.SceneObjects(1); source = SfxZone(); source.GetComponent<SfxArea>().oneTimeSFX = true; });
            MoveTo(Mover("Player", "InteractiveArea"), Vector3.zero);
            Assert.True(source.isPlaying);
            // The scene is saved after the sound has played once.
            GameManager.SerializedManager.SaveScene_internal("Street", Object.FindObjectOfType<SceneInfo>());

            Tests.Save.SaveKit.Scene("Street", () => { Tests.Save.SaveKit.SceneObjects(1); source = SfxZone(); source.GetComponent<SfxArea>().oneTimeSFX = true; });
            // Loading the saved state into the rebuilt scene is what keeps the second entry
            // silent.
            GameManager.SerializedManager.LoadScene_internal("Street");
            MoveTo(Mover("Player", "InteractiveArea"), Vector3.zero);
            Assert.False(source.isPlaying);
        }

        [Fact]
        public void SnapshotZoneGoesToItsSnapshotOnEnterAndBackOnExit()
        {
            var mixer = new AudioMixer("MusicAmbience");
            var outside = mixer.AddSnapshot(AudioManager.MUSICAMBIENCE_DEFAULT);
            var inside = mixer.AddSnapshot(AudioManager.MUSICAMBIENCE_INTERIORS);
            var zone = Zone(typeof(BoxCollider2D), typeof(SnapshotTransition));
            zone.GetComponent<SnapshotTransition>().transitionin = inside;
            zone.GetComponent<SnapshotTransition>().transitionout = outside;
            var player = Mover("Player", "Default");

            // Entering moves the mixer to the inside snapshot and leaving moves it to the outside
            // one, both compared by reference.
            MoveTo(player, Vector3.zero);
            Assert.Same(inside, mixer.CurrentSnapshot);
            MoveTo(player, new Vector3(10, 10, 0));
            Assert.Same(outside, mixer.CurrentSnapshot);
        }
    }
}
