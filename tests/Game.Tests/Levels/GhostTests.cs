/*
 * Sets up a booted game with another living character, two ghosts and the duat stone. The control
 * key then moves play into the Duat realm, with the first ghost placed next to the body, which
 * freezes. Further presses cycle through the ghosts and back round. Blocking the switch keeps the
 * current ghost and plays the camera's blocked clip, and Tab returns control to the body, which is
 * unfrozen again. A follower object tracks whichever character is active.
 */
using System;
using CrossingSouls;
using CrossingSouls.Player;
using UnityEngine;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Levels
{
    /// <summary>The Duat side of the party: cycling ghosts, the frozen body, the camera overlay, the follower.</summary>
    public class GhostTests : EngineTest
    {
        // Booted game: living Chris and Matt, ghosts Chris and Kevin, the duat stone; the level's Duat camera.
        internal static DuatCamera TwoGhosts()
        {
            NewGame();
            var pm = PlayerManager.Instance;
            pm.AddAvailableCharacter("Living", "Matt");
            pm.AddAvailableCharacter("Duat", "Chris");
            pm.AddAvailableCharacter("Duat", "Kevin");
            pm.HasDuatStone = true;
            // The camera is returned so that tests can read its animator and audio clips.
            return GameManager.RealmManager.DuatCamera;
        }

        // World's booted tests press keys through it.
        internal static void Tap(KeyCode key) { Press(key); }

        [Fact]
        public void ControlCyclesTheGhostsWhileTheBodyStaysFrozenAndTheFollowerTracksThem()
        {
            var cam = TwoGhosts();
            var body = PlayerManager.Instance.ActiveCharacter;
            var follower = new GameObject("Follower").AddComponent<FollowActiveCharacter>();
            // One frame lets the follower move onto the body.
            Engine.Frame();
            Assert.Equal(body.Parent.transform.position, follower.transform.position);

            Press(KeyCode.LeftControl);
            var first = PlayerManager.Instance.ActiveCharacter;
            Assert.Equal(CharacterNames.Chris, first.CharacterName);
            Assert.Equal(Realms.Duat, first.Parent.Realm);
            var ghostTile = first.Parent.CSRigidbody.CurrentTile;
            var bodyTile = body.Parent.CSRigidbody.CurrentTile;
            Assert.NotSame(bodyTile, ghostTile);                               // on a free tile beside the body
            // The ghost's tile is within one cell of the body's on each axis, so the ghost is on a
            // side or diagonal neighbour.
            Assert.True(System.Math.Abs(ghostTile.X - bodyTile.X) <= 1 && System.Math.Abs(ghostTile.Y - bodyTile.Y) <= 1);
            Assert.True(body.CharacterController.MovementForbidden);       // the body freezes
            Assert.False(body.CharacterAnimation.enabled);
            // After the switch, the camera's audio source holds the Duat-on clip.
            Assert.Same(cam.duatOn, cam.GetComponent<AudioSource>().clip);
            Engine.Frame();
            Assert.Equal(first.Parent.transform.position, follower.transform.position);
            Assert.NotEqual(body.Parent.transform.position, follower.transform.position);

            Press(KeyCode.LeftControl);                                       // next ghost
            var kevin = PlayerManager.Instance.ActiveCharacter;
            Assert.Equal(CharacterNames.Kevin, kevin.CharacterName);
            // Only the active ghost's object stays active in the hierarchy.
            Assert.True(kevin.gameObject.activeInHierarchy);
            Assert.False(first.gameObject.activeInHierarchy);
            Press(KeyCode.LeftControl);                                       // and round again
            Assert.Same(first, PlayerManager.Instance.ActiveCharacter);

            PlayerManager.Instance.CanSwitchDuats = false;                    // blocked: the camera's clip says so
            Press(KeyCode.LeftControl);
            Assert.Same(first, PlayerManager.Instance.ActiveCharacter);
            Assert.Same(cam.onDuatBloqued, cam.GetComponent<AudioSource>().clip);

            // Sixty frames let the camera's clip end; the realm test in LevelTests shows that a
            // Tab press is not taken while that clip runs.
            Engine.Frames(60);
            Press(KeyCode.Tab);
            Assert.Same(body, PlayerManager.Instance.ActiveCharacter);
            Assert.False(body.CharacterController.MovementForbidden);
            Assert.True(body.CharacterAnimation.enabled);
            Assert.Same(cam.duatOff, cam.GetComponent<AudioSource>().clip);
        }
    }
}
