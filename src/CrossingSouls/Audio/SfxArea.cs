/*
 * Trigger area that plays its clip, and can shake the camera and vibrate the controller, when the
 * player's interactive-area collider enters. _playerInArea blocks a replay until that collider
 * exits. _sfxPlayed, set from oneTimeSFX, blocks replays for good. Awake registers the component
 * in SerializedManager under UniqueID, and the IRuntimeSerializable methods write and read back
 * _sfxPlayed and oneTimeSFX.
 */
using UnityEngine;

using CrossingSouls.SaveSystem;
using VoxelBusters.RuntimeSerialization;

namespace CrossingSouls.Audio
{
	[RuntimeSerializable(false, false)]
	public class SfxArea : SfxObject, IRuntimeSerializable
	{
		#region Propierties

		public string UniqueID
		{
			get
			{
				return _uniqueID;
			}
		}

		#endregion

		#region Inspector Variables

		[Header("Audio")]
		public bool oneTimeSFX;
		public bool loop;
        public bool playOnAwake;

		public AudioClip Sfx;

		[Header("Shake")]
		public Com.LuisPedroFonseca.ProCamera2D.ShakePreset shakePreset;
		public VibrationPreset vibration;

		#endregion

	
		#region Private variables

		private Collider2D _collider2D;
		private bool _playerInArea;
		private bool _sfxPlayed;
		[SerializeField, UniqueIdentifier]
		string _uniqueID;

		#endregion

		#region MonoBehaviour Functions

		protected override void Awake()
		{
			base.Awake();

			// Runs after base.Awake, so _sfxSound is already found before the object is registered
			// by its unique id.
			SerializedManager.Add(UniqueID, this);
		}

		private void Start()
		{
			// Applies the clip and loop flag once at start. OnTriggerEnter2D reapplies loop before
			// each play.
			_sfxSound.clip = Sfx;
			_sfxSound.loop = loop;

            if(playOnAwake)
            {
                Play(Sfx);
            }
			
		}

		void OnTriggerEnter2D(Collider2D other)
		{
			if (enabled)
			{
				// Keeps the most recently entered collider. IsPLayerInArea then tests that
				// collider, whichever object it is.
				if (_collider2D != other)
				{
					_collider2D = other;
				}

				// Plays only when all four hold: the entering collider is the player's interactive
				// area, this is not a spent one-time sound, the player was not already inside, and
				// the source is not still playing.
				if (IsPLayerInArea() && !_sfxPlayed && !_playerInArea && !_sfxSound.isPlaying)
				{
					_sfxSound.loop = loop;

					Play(Sfx);

					_playerInArea = true;
					// For a one-time area this becomes true and stays true even after exit. For
					// other areas it is reset to false.
					_sfxPlayed = oneTimeSFX;

					if (shakePreset != null)
						GameManager.CSCamera.Shake(shakePreset);

					// A zero intensity turns vibration off for this area.
					if (vibration.intensity > 0)
						GameManager.InputDeviceController.Vibrate(vibration);
				}
			}
		}

		void OnTriggerExit2D(Collider2D other)
		{
			// Only the player's interactive-area collider clears the flag, so other objects
			// leaving do not re-arm the sound.
			if (other.CompareTagAndLayer("Player", "InteractiveArea"))
			{
				_playerInArea = false;
			}
		}

		#endregion

		#region Helper Functions

		private bool IsPLayerInArea()
		{
			bool r = true;
			r &= _collider2D.CompareTagAndLayer("Player", "InteractiveArea");

			return r;
		}

		#endregion

		#region IRuntimeSerializable implementation

		public void WriteSerializationData(RuntimeSerializationInfo _info)
		{
			_info.AddValue<bool>("sfxPlayed", _sfxPlayed);
			_info.AddValue<bool>("oneTimeSFX", oneTimeSFX);
		}

		/// <summary>
		/// The restored oneTimeSFX replaces the Inspector value, and a restored true _sfxPlayed
		/// keeps the sound silenced.
		/// </summary>
		public object ReadSerializationData(RuntimeSerializationInfo _info)
		{
			_sfxPlayed = _info.GetValue<bool>("sfxPlayed");
			oneTimeSFX = _info.GetValue<bool>("oneTimeSFX");

			return this;
		}

		#endregion
	}
}
