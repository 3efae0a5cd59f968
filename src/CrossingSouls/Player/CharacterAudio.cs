/*
 * Plays the character's sounds through four AudioSources. Most of the methods receive animation
 * events and act only when the event is null (a direct call) or comes from the clip holding more
 * than half the blend weight. Footstep, splash and landing sounds are chosen from the current tile
 * at the player's shadow level, reached through the CharacterManager that Init caches, so Init
 * must run before them. Clip sets come from a CharacterAudioContainer, and GetRandomClip picks one
 * entry from an array at random.
 */
using System;
using CrossingSouls.Entity.Core;
using CrossingSouls.TileDev;
using UnityEngine;

namespace CrossingSouls.Player
{
    public class CharacterAudio : MonoBehaviour
    {
        /// <summary>
        /// Carries steps, splashes, landings, idle, evade and exhausted sounds; the three sources
        /// below carry, in order, death, recovery and damage sounds, attack sounds, and yield
        /// sounds.
        /// </summary>
        [SerializeField, Header("Audio Listeners")]
        protected AudioSource footAudioSource;
        [SerializeField]
        protected AudioSource healthAudioSource;
        [SerializeField]
        protected AudioSource combatAudioSource;
        [SerializeField]
        protected AudioSource yieldAudioSource;

        /// <summary>
        /// The methods from PlayWalkingStepAudioClip through PlayExhaustedAudioClip do nothing
        /// while this container is unassigned.
        /// </summary>
        [SerializeField, Header("Character Audio Container")]
        protected CharacterAudioContainer characterAudioContainer;

        private CharacterManager _characterManager;

        ////

        public void Init()
        {
            _characterManager = GetComponent(typeof(CharacterManager)) as CharacterManager;
        }

        /// <summary>
        /// Each Stop method ignores an unassigned source, so it can be called on a character
        /// without that source set.
        /// </summary>
        public void StopFootAudioSource()
        {
            if (footAudioSource != null)
            {
                footAudioSource.Stop();
            }
        }

        public void StopHealthAudioSource()
        {
            if (healthAudioSource != null)
            {
                healthAudioSource.Stop();
            }
        }

        public void StopCombatAudioSource()
        {
            if (combatAudioSource != null)
            {
                combatAudioSource.Stop();
            }
        }

        public void StopYieldAudioSource()
        {
            if (yieldAudioSource != null)
            {
                yieldAudioSource.Stop();
            }
        }

        public void PlayWalkingStepAudioClip(AnimationEvent evnt = null)
        {
            if (characterAudioContainer == null)
            {
                return;
            }

            if ((evnt == null) || ((evnt != null) && evnt.animatorClipInfo.weight > 0.5f))
            {
                // The tile's properties are indexed by level, and the shadow level picks the entry
                // for the floor under the character.
                Tile currentTile = _characterManager.Parent.CSRigidbody.CurrentTile;
                int shadowLevel = _characterManager.Parent.PlayerWorldPosition.ShadowLevel;

                TileProperty tileProperty = currentTile.TileProperty[shadowLevel];

                // Only Floor tiles produce steps; any other tile type plays nothing.
                if (tileProperty.TileType == TileType.Floor)
                {
                    Footstep _footstep;
                    // Each listed subtype looks up its own footstep entry with List.Find, which
                    // returns the first match or null; subtypes not listed fall back to the
                    // Default entry.
                    switch (tileProperty.TileSubtype)
                    {
                        case TileSubtype.Wood:
                            {
                                _footstep = characterAudioContainer.generalAudio.footsteps.Find(x => x.tiletype == TileSubtype.Wood);
                                break;
                            }
                        case TileSubtype.Grass:
                            {
                                _footstep = characterAudioContainer.generalAudio.footsteps.Find(x => x.tiletype == TileSubtype.Grass);
                                break;
                            }
                        case TileSubtype.Metal:
                            {
                                _footstep = characterAudioContainer.generalAudio.footsteps.Find(x => x.tiletype == TileSubtype.Metal);
                                break;
                            }
                        case TileSubtype.Sand:
                            {
                                _footstep = characterAudioContainer.generalAudio.footsteps.Find(x => x.tiletype == TileSubtype.Sand);
                                break;
                            }
                        case TileSubtype.Carpet:
                            {
                                _footstep = characterAudioContainer.generalAudio.footsteps.Find(x => x.tiletype == TileSubtype.Carpet);
                                break;
                            }
                        case TileSubtype.Platform:
                            {
                                TileSubtype _ts = TileSubtype.Default;
                                // On a platform, FloatValue truncated toward zero picks the
                                // surface: 0 Wood, 1 Default, 2 Grass, 3 Metal, 4 Sand, 5 Carpet.
                                // For example, 3.7 becomes 3 and plays metal steps, and any other
                                // value keeps Default.
                                switch ((int)tileProperty.FloatValue)
                                {
                                    case 0:
                                        {
                                            _ts = TileSubtype.Wood;
                                            break;
                                        }
                                    case 1:
                                        {
                                            _ts = TileSubtype.Default;
                                            break;
                                        }
                                    case 2:
                                        {
                                            _ts = TileSubtype.Grass;
                                            break;
                                        }
                                    case 3:
                                        {
                                            _ts = TileSubtype.Metal;
                                            break;
                                        }
                                    case 4:
                                        {
                                            _ts = TileSubtype.Sand;
                                            break;
                                        }
                                    case 5:
                                        {
                                            _ts = TileSubtype.Carpet;
                                            break;
                                        }
                                }

                                _footstep = characterAudioContainer.generalAudio.footsteps.Find(x => x.tiletype == _ts);
                                break;
                            }
                        default:
                            {
                                _footstep = characterAudioContainer.generalAudio.footsteps.Find(x => x.tiletype == TileSubtype.Default);
                                break;
                            }
                    }

                    // If the container has no entry for the surface, the step is silent and no
                    // exception occurs.
                    if(_footstep == null)
                    {
                        return;
                    }

                    if (_footstep.tiletype != TileSubtype.NonTraversable)
                    {
                        if (footAudioSource != null)
                        {
                            // An event int parameter of 1 selects right-foot clips; any other
                            // value, including a direct call with no event, selects left-foot
                            // clips.
                            footAudioSource.PlayOneShot(evnt?.intParameter == 1 ? GetRandomClip(_footstep.rightFeet) : GetRandomClip(_footstep.leftFeet));
                        }
                    }
                }
            }
        }

        public void PlaySplashAudioClip(AnimationEvent evnt = null)
        {
            if (characterAudioContainer == null)
            {
                return;
            }

            if ((evnt == null) || ((evnt != null) && evnt.animatorClipInfo.weight > 0.5f))
            {
                Tile currentTile = _characterManager.Parent.CSRigidbody.CurrentTile;
                int shadowLevel = _characterManager.Parent.PlayerWorldPosition.ShadowLevel;

                TileType tileType = currentTile.GetTileType(shadowLevel);
                TileSubtype tileSubtype = currentTile.GetTileSubtype(shadowLevel);

                // Only harmful lava or water tiles make a splash; other harmful subtypes and all
                // non-harmful tiles stay silent.
                if (tileType == TileType.Harmful)
                {
                    if (tileSubtype == TileSubtype.Lava)
                    {
                        footAudioSource.PlayOneShot(characterAudioContainer.generalAudio.lavaSplash);
                    }
                    else if (tileSubtype == TileSubtype.Water)
                    {
                        footAudioSource.PlayOneShot(characterAudioContainer.generalAudio.waterSplash);
                    }
                }
            }
        }

        public void PlayLandingAudioClip(AnimationEvent evnt = null)
        {
            if (characterAudioContainer == null)
            {
                return;
            }

            if ((evnt == null) || ((evnt != null) && evnt.animatorClipInfo.weight > 0.5f))
            {
                Tile currentTile = _characterManager.Parent.CSRigidbody.CurrentTile;
                int shadowLevel = _characterManager.Parent.PlayerWorldPosition.ShadowLevel;

                TileProperty tileProperty = currentTile.TileProperty[shadowLevel];

                // Metal floors play the metal landing, and Wood, Default, Grass, Sand and Carpet
                // play the generic one. Platforms use the footstep FloatValue codes, where 3 is
                // metal and 0 to 2, 4 and 5 are generic; other subtypes, other codes and non-floor
                // tiles play nothing.
                if (tileProperty.TileType == TileType.Floor)
                {
                    switch (tileProperty.TileSubtype)
                    {
                        case TileSubtype.Metal:
                            {
                                footAudioSource.PlayOneShot(characterAudioContainer.generalAudio.metalLanding);
                                break;
                            }
                        case TileSubtype.Wood:
                        case TileSubtype.Default:
                        case TileSubtype.Grass:
                        case TileSubtype.Sand:
                        case TileSubtype.Carpet:
                            {
                                footAudioSource.PlayOneShot(characterAudioContainer.generalAudio.genericLanding);
                                break;
                            }
                        case TileSubtype.Platform:
                            {
                                switch ((int)tileProperty.FloatValue)
                                {
                                    case 3:
                                        {
                                            footAudioSource.PlayOneShot(characterAudioContainer.generalAudio.metalLanding);
                                            break;
                                        }
                                    case 0:
                                    case 1:
                                    case 2:
                                    case 4:
                                    case 5:
                                        {
                                            footAudioSource.PlayOneShot(characterAudioContainer.generalAudio.genericLanding);
                                            break;
                                        }
                                    default:
                                        {
                                            break;
                                        }
                                }

                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }
                }
            }
        }

        public void PlayWaitingAudioClip(AnimationEvent evnt = null)
        {
            if (characterAudioContainer == null)
            {
                return;
            }

            if ((evnt == null) || ((evnt != null) && evnt.animatorClipInfo.weight > 0.5f))
            {
                // Plays the single idle clip rather than a random pick.
                footAudioSource.PlayOneShot(characterAudioContainer.idleClips);
            }
        }

        public void PlayEvadeAudioClip(AnimationEvent evnt = null)
        {
            if (characterAudioContainer == null)
            {
                return;
            }

            if ((evnt == null) || ((evnt != null) && evnt.animatorClipInfo.weight > 0.5f))
            {
                // Each accepted call draws a fresh random evade clip.
                footAudioSource.PlayOneShot(GetRandomClip(characterAudioContainer.evadeClips));
            }
        }

        public void PlayExhaustedAudioClip(AnimationEvent evnt = null)
        {
            if (characterAudioContainer == null)
            {
                return;
            }

            if ((evnt == null) || ((evnt != null) && evnt.animatorClipInfo.weight > 0.5f))
            {
                footAudioSource.PlayOneShot(characterAudioContainer.exhausted);
            }
        }

        /// <summary>
        /// Death, recovery and damage sounds share healthAudioSource, so StopHealthAudioSource cuts
        /// any of them.
        /// </summary>
        public void PlayDeathAudioClip(AnimationEvent evnt = null)
        {
            if ((evnt == null) || ((evnt != null) && evnt.animatorClipInfo.weight > 0.5f))
            {
                healthAudioSource.PlayOneShot(GetRandomClip(characterAudioContainer.deathClips));
            }
        }

        public void PlayHealthRecoveredAudioClip(AnimationEvent evnt = null)
        {
            if ((evnt == null) || ((evnt != null) && evnt.animatorClipInfo.weight > 0.5f))
            {
                healthAudioSource.PlayOneShot(GetRandomClip(characterAudioContainer.healthRecoveredClips));
            }
        }

        /// <summary>
        /// Has no event parameter or weight gate, so each call plays a damage clip.
        /// </summary>
        public void PlayDamageAudioClip()
        {
            healthAudioSource.PlayOneShot(GetRandomClip(characterAudioContainer.damageClips));
        }

        public void PlayAttackAudioClip(AnimationEvent evnt = null)
        {
            if ((evnt == null) || ((evnt != null) && evnt.animatorClipInfo.weight > 0.5f))
            {
                // The event's int parameter selects attack set 1, 2 or 3. Other values, or a
                // direct call where evnt?.intParameter is null, play no attack sound.
                switch (evnt?.intParameter)
                {
                    case 1:
                        {
                            combatAudioSource.PlayOneShot(GetRandomClip(characterAudioContainer.attack1Clips));
                            break;
                        }
                    case 2:
                        {
                            combatAudioSource.PlayOneShot(GetRandomClip(characterAudioContainer.attack2Clips));
                            break;
                        }
                    case 3:
                        {
                            combatAudioSource.PlayOneShot(GetRandomClip(characterAudioContainer.attack3Clips));
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }

                // The yield clip follows every accepted call, even when no attack set matched; it
                // is called without an event, so its own gate always passes.
                PlayYieldAudioClip();
            }
        }

        public void PlayYieldAudioClip(AnimationEvent evnt = null)
        {
            if ((evnt == null) || ((evnt != null) && evnt.animatorClipInfo.weight > 0.5f))
            {
                yieldAudioSource.PlayOneShot(GetRandomClip(characterAudioContainer.yieldAttackClips));
            }
        }

        ////

        protected AudioClip GetRandomClip(AudioClip[] clips)
        {
            // A null or empty array yields a null clip.
            if (clips == null || clips.Length == 0)
            {
                return null;
            }

            // Random.Range with int arguments excludes the upper bound, so with three clips the
            // index is 0, 1 or 2.
            return clips[UnityEngine.Random.Range(0, clips.Length)];
        }
    }
}
