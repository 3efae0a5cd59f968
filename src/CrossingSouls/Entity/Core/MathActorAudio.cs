/*
 * Character audio component that only exposes its container cast to MathAudioContainer, which is
 * null for any other container type.
 */
using UnityEngine;

namespace CrossingSouls.Entity.Core
{
    public class MathActorAudio : ActorAudio
    {
        #region Private Properties
        private MathAudioContainer _mathAudioContainer              { get { return this.characterAudioContainer as MathAudioContainer; } }
        #endregion

    }
}
