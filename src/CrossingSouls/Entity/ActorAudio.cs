/*
 * Plays an actor's sound effects, mostly when animation events call it, taking clips from a
 * serialized CharacterAudioContainer. Footstep, landing and splash sounds depend on the tile under
 * the actor's shadow at the shadow's level, which is looked up through the scene's TileManager.
 * Each sound kind goes to its own AudioSource: foot, health, combat or yield. Awake makes the
 * actor source the base class's _audioSource. Awake must run before the tile-based methods, since
 * they rely on the _tileManager and _entityController it sets. Every Play method accepts a null
 * event, which lets code call it directly without an animation.
 */
using System;
using UnityEngine;
using CrossingSouls.Entity.Core;
using CrossingSouls.TileDev;

/// <summary>
/// Pairs a clip with a volume kept in 0–1 by the inspector's Range attribute, so both can be edited
/// together.
/// </summary>
[Serializable]
public struct AudioClipVolumenTuple
{
	public AudioClip clip;
	[Range(0, 1)]
	public float volumen;

	public AudioClipVolumenTuple(AudioClip clip, float volumen)
	{
		this.clip = clip;
		this.volumen = volumen;
	}

	public override string ToString()
	{
		return $"[AudioClipVolumenTuple] clip: {clip} volumen: {volumen}";
	}
}

namespace CrossingSouls.Entity
{
	public class ActorAudio : EntityAudio
	{
		[SerializeField, Header("Actor Audio Stuff")]
		protected AudioSource actorAudioSource;
		[SerializeField, Header("Audio Listeners")]
		protected AudioSource footAudioSource;
		[SerializeField]
		protected AudioSource healthAudioSource;
		[SerializeField]
		protected AudioSource combatAudioSource;
		[SerializeField]
		protected AudioSource yieldAudioSource;

		[SerializeField, Space(20f)]
		protected CharacterAudioContainer characterAudioContainer;

		private TileManager _tileManager;

		/// <summary>
		/// Does not call base.Awake; it fills the base fields _entityController and _audioSource
		/// itself.
		/// </summary>
		protected override void Awake()
		{
			this._entityController = GetComponent(typeof(EntityController)) as EntityController;
			// Takes the first TileManager found in the scene; tile lookups below fail if there is
			// none.
			this._tileManager = GameObject.FindObjectOfType<TileManager>();

			this._audioSource = this.actorAudioSource;
		}

		/// <summary>
		/// Play a random audio clip from the array
		/// And only play the audio if the weight of the animation layer of the event is activated
		/// </summary>
		/// <param name="evnt">The animation event</param>
		public void PlayWalkingStepAudioClip(AnimationEvent evnt = null)
		{
			if (characterAudioContainer == null)
				return;
			// A null event means a direct call and always passes. An event passes only when its
			// clip's blend weight is above 0.5, so a layer that is mostly blended out stays
			// silent; exactly 0.5 is skipped.
			if ((evnt == null) || (evnt != null && evnt.animatorClipInfo.weight > 0.5f))
			{
				// The tile is read at the shadow's position, and the shadow level selects which
				// layer's type and subtype are used.
				Tile tile = _tileManager.GetTile(_entityController.ObjectWorldPosition.ShadowTransform.position);
				TileType type = tile.GetTileType(_entityController.ObjectWorldPosition.ShadowLevel);
				TileSubtype subtype = tile.GetTileSubtype(_entityController.ObjectWorldPosition.ShadowLevel);

				Footstep footstep;
				// Only floor tiles give footsteps; other tile types make no sound.
				if (type == TileType.Floor)
				{
					switch (subtype)
					{
						case TileSubtype.Wood:
							footstep = characterAudioContainer.generalAudio.footsteps.Find(x => x.tiletype == TileSubtype.Wood);
							break;
						case TileSubtype.Grass:
							footstep = characterAudioContainer.generalAudio.footsteps.Find(x => x.tiletype == TileSubtype.Grass);
							break;
						case TileSubtype.Metal:
							footstep = characterAudioContainer.generalAudio.footsteps.Find(x => x.tiletype == TileSubtype.Metal);
							break;
						case TileSubtype.Sand:
							footstep = characterAudioContainer.generalAudio.footsteps.Find(x => x.tiletype == TileSubtype.Sand);
							break;
						case TileSubtype.Carpet:
							footstep = characterAudioContainer.generalAudio.footsteps.Find(x => x.tiletype == TileSubtype.Carpet);
							break;
						case TileSubtype.Platform:

							TileSubtype _ts = TileSubtype.Default;
							// Maps integer codes 0–5 to subtypes; any other value leaves _ts at
							// Default.
							switch ((int)subtype)
							{
								case 0:
									_ts = TileSubtype.Wood;
									break;
								case 1:
									_ts = TileSubtype.Default;
									break;
								case 2:
									_ts = TileSubtype.Grass;
									break;
								case 3:
									_ts = TileSubtype.Metal;
									break;
								case 4:
									_ts = TileSubtype.Sand;
									break;
								case 5:
									_ts = TileSubtype.Carpet;
									break;
							}
							// Find returns the first entry whose tiletype matches, or null when
							// none does, which the check below turns into silence.
							footstep = characterAudioContainer.generalAudio.footsteps.Find(x => x.tiletype == _ts);
							break;
						default:
							footstep = characterAudioContainer.generalAudio.footsteps.Find(x => x.tiletype == TileSubtype.Default);
							break;
					}

					if (footstep == null)
						return;

					// Entries marked Empty give no sound. Event intParameter 1 picks a right-foot
					// clip; any other value, or a null event, picks a left-foot clip.
					if (footstep.tiletype != TileSubtype.Empty && footAudioSource != null)
						footAudioSource.PlayOneShot((evnt == null || evnt.intParameter != 1) ? GetRandomClip(footstep.leftFeet) : GetRandomClip(footstep.rightFeet));
				}
			}
		}

		/// <summary>
		/// Plays a audio clip when a character lands.
		/// </summary>
		/// <param name="evnt"></param>
		public void PlayLandingAudioClip(AnimationEvent evnt = null)
		{
			if (characterAudioContainer == null)
				return;
			if ((evnt == null) || (evnt != null && evnt.animatorClipInfo.weight > 0.5f))
			{
				Tile tile = _tileManager.GetTile(_entityController.ObjectWorldPosition.ShadowTransform.position);
				TileType type = tile.GetTileType(_entityController.ObjectWorldPosition.ShadowLevel);
				TileSubtype subtype = tile.GetTileSubtype(_entityController.ObjectWorldPosition.ShadowLevel);

				if (type == TileType.Floor)
				{
					// Metal floors give the metal landing clip and the listed softer subtypes the
					// generic one; any subtype not listed gives no sound.
					switch (subtype)
					{
						case TileSubtype.Metal:
							footAudioSource.PlayOneShot(characterAudioContainer.generalAudio.metalLanding);
							break;
						case TileSubtype.Wood:
						case TileSubtype.Default:
						case TileSubtype.Grass:
						case TileSubtype.Sand:
						case TileSubtype.Carpet:
							footAudioSource.PlayOneShot(characterAudioContainer.generalAudio.genericLanding); 
							break;
						case TileSubtype.Platform:
							// Uses the same integer codes as the footstep mapping: code 3 lands as
							// metal, codes 0–2, 4 and 5 as generic, and others are silent.
							switch ((int)subtype)
							{
								case 3:
									footAudioSource.PlayOneShot(characterAudioContainer.generalAudio.metalLanding);
									break;
								case 0:
								case 1:
								case 2:
								case 4:
								case 5:
									footAudioSource.PlayOneShot(characterAudioContainer.generalAudio.genericLanding);
									break;
							}
							break;
					}
				}
			}
		}

		/// <summary>
		/// Plays the audio clip a the player is immersed in liquid or lava.
		/// </summary>
		/// <param name="evnt"></param>
		public void PlaySplashAudioClip(AnimationEvent evnt = null)
		{
			if (footAudioSource == null)
			{
				Debug.LogError("ActorAudio.PlaySplashAudioClip: El audioSource footAudioSource es nulo");
				return;
			}

			if (characterAudioContainer == null)
				return;
			if ((evnt == null) || (evnt != null && evnt.animatorClipInfo.weight > 0.5f))
			{
				Tile tile = _tileManager.GetTile(_entityController.ObjectWorldPosition.ShadowTransform.position);
				TileType type = tile.GetTileType(_entityController.ObjectWorldPosition.ShadowLevel);
				TileSubtype subtype = tile.GetTileSubtype(_entityController.ObjectWorldPosition.ShadowLevel);

				// Only harmful tiles whose subtype is Lava or Water splash; each uses its own
				// clip.
				if (type == TileType.Harmful)
				{
					switch (subtype)
					{
						case TileSubtype.Lava:
							footAudioSource.PlayOneShot(characterAudioContainer.generalAudio.lavaSplash); 
							break;
						case TileSubtype.Water:
							footAudioSource.PlayOneShot(characterAudioContainer.generalAudio.waterSplash);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Plays the idle audio clip.
		/// </summary>
		/// <param name="evnt"></param>
		public void PlayWaitingAudioClip(AnimationEvent evnt = null)
		{
			if (footAudioSource == null)
			{
				Debug.LogError("ActorAudio.PlayWaitingAudioClip: El audioSource footAudioSource es nulo");
				return;
			}

			if ((evnt == null) || (evnt != null && evnt.animatorClipInfo.weight > 0.5f))
				footAudioSource.PlayOneShot(characterAudioContainer.idleClips);
		}

		/// <summary>
		/// Plays the audio clip of character evasion.
		/// </summary>
		public void PlayEvadeAudioClip(AnimationEvent evnt = null)
		{
			if (footAudioSource == null)
			{
				Debug.LogError("ActorAudio.PlayEvadeAudioClip: El audioSource footAudioSource es nulo");
				return;
			}

			if ((evnt == null) || (evnt != null && evnt.animatorClipInfo.weight > 0.5f))
				footAudioSource.PlayOneShot(GetRandomClip(characterAudioContainer.evadeClips));
		}

		public void PlayExhaustedAudioClip(AnimationEvent evnt = null)
		{
			if (footAudioSource == null)
			{
				Debug.LogError("ActorAudio.PlayExhaustedAudioClip: El audioSource footAudioSource es nulo");
				return;
			}

			if ((evnt == null) || (evnt != null && evnt.animatorClipInfo.weight > 0.5f))
				footAudioSource.PlayOneShot(characterAudioContainer.exhausted);
		}

		/// <summary>
		/// Play the clip when the character's life drops to 0.
		/// </summary>
		/// <param name="evnt"></param>
		public void PlayDeathAudioClip(AnimationEvent evnt = null)
		{
			// Health-related sounds (death, recovery, damage) share healthAudioSource, so they can
			// overlap one another but not the combat or foot sounds.
			if ((evnt == null) || (evnt != null && evnt.animatorClipInfo.weight > 0.5f))
				healthAudioSource.PlayOneShot(GetRandomClip(characterAudioContainer.deathClips));
		}

		/// <summary>
		/// Play the clip when the character receives life recovery
		/// </summary>
		/// <param name="evnt"></param>
		public void PlayHealthRecoveredAudioClip(AnimationEvent evnt = null)
		{
			if ((evnt == null) || (evnt != null && evnt.animatorClipInfo.weight > 0.5f))
				healthAudioSource.PlayOneShot(GetRandomClip(characterAudioContainer.healthRecoveredClips));
		}

		/// <summary>
		/// Plays the damage received by the character
		/// </summary>
		/// <param name="evnt"></param>
		public void PlayDamageAudioClip(AnimationEvent evnt = null)
		{
			if ((evnt == null) || (evnt != null && evnt.animatorClipInfo.weight > 0.5f))
				healthAudioSource.PlayOneShot(GetRandomClip(characterAudioContainer.damageClips));
		}

		/// <summary>
		/// Play the clip when the character hits
		/// </summary>
		/// <param name="evnt"></param>
		public void PlayAttackAudioClip(AnimationEvent evnt = null)
		{
			if ((evnt == null) || (evnt != null && evnt.animatorClipInfo.weight > 0.5f))
			{
				// intParameter 1–3 selects the attack clip set. A null event maps to 0, so it
				// plays no attack clip but still plays the yield clip.
				switch (evnt == null ? 0 : evnt.intParameter)
				{
					case 1:
						combatAudioSource.PlayOneShot(GetRandomClip(characterAudioContainer.attack1Clips));
						break;
					case 2:
						combatAudioSource.PlayOneShot(GetRandomClip(characterAudioContainer.attack2Clips));
						break;
					case 3:
						combatAudioSource.PlayOneShot(GetRandomClip(characterAudioContainer.attack3Clips));
						break;
				}
				// Called with no event, so the yield clip always plays after any attack event that
				// passed the weight check.
				PlayYieldAudioClip();
			}
		}

		/// <summary>
		/// Plays the yield attack audio clip.
		/// </summary>
		public void PlayYieldAudioClip(AnimationEvent evnt = null)
		{
			if ((evnt == null) || (evnt != null && evnt.animatorClipInfo.weight > 0.5f))
				yieldAudioSource.PlayOneShot(GetRandomClip(characterAudioContainer.yieldAttackClips));
		}

		/// <summary>
		/// Get a random audio clip from an array of audio clips.
		/// </summary>
		/// <param name="clips">The audio clips</param>
		/// <returns>A random audio clip.</returns>
		protected AudioClip GetRandomClip(AudioClip[] clips)
		{
			// The int overload of Random.Range excludes its maximum, so three clips give index 0,
			// 1 or 2. An empty array gives index 0 and throws an out-of-range error.
			return clips[UnityEngine.Random.Range(0, clips.Length)];
		}

		protected void PlayActorAudioClip(AudioClip clip)
		{
			// Plays through the actor source, which Awake also set as the base _audioSource.
			actorAudioSource.PlayOneShot(clip);
		}
	}
}
