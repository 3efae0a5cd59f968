/*
 * Shared asset with one footstep set per tile subtype, water and lava splash clips, and generic
 * and metal landing clips. Footstep pairs a tile subtype with arrays of left-foot and right-foot
 * clips.
 */
using CrossingSouls.TileDev;
using System.Collections.Generic;
using UnityEngine;

namespace CrossingSouls.Entity.Core
{
    public class GeneralAudioContainer : ScriptableObject
    {
        [Header("Foot Audio Clips")]
        public List<Footstep> footsteps;
        [Header("Splash Sounds")]
        public AudioClip waterSplash;
        public AudioClip lavaSplash;
        [Header("Landing On Ground")]
        public AudioClip genericLanding;
        public AudioClip metalLanding;
    }
    [System.Serializable]
    public class Footstep
    {
        public TileSubtype tiletype;
        public AudioClip[] leftFeet, rightFeet;

        public override string ToString()
        {
            // Arrays formatted this way print their type name, such as "UnityEngine.AudioClip[]",
            // not the clips they contain.
            return string.Format("Subtype: {0} - LeftSteps: {1}, RightSteps: {2}", tiletype, leftFeet, rightFeet);
        }
    }
}
