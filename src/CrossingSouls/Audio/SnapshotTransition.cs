/*
 * Switches the audio mixer to one snapshot immediately when any 2D collider enters this trigger,
 * and to another snapshot when any collider exits.
 */
using UnityEngine;
using UnityEngine.Audio;
using CrossingSouls.SaveSystem;

namespace CrossingSouls.Audio
{
    public class SnapshotTransition : MonoBehaviour
    {
		public AudioMixerSnapshot transitionin;
		public AudioMixerSnapshot transitionout;

        void OnTriggerEnter2D(Collider2D other)
        {
			transitionin.TransitionTo(0);
        }

        void OnTriggerExit2D(Collider2D other)
        {
			transitionout.TransitionTo(0);
        }
    }
}
