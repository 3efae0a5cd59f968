/*
 * Drives the jetpack's particles and sound each frame during play. Holding special move in the air
 * turns them on; releasing it or landing turns them off and plays an end sound. If energy falls
 * below 30 while the jetpack is on, a coroutine flickers it off and on three times over 2.2
 * seconds, and the malfunction flag holds off normal toggling meanwhile. Landing or releasing
 * cancels the flicker at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CrossingSouls.Player {

	public class MattFXs : CharacterFXs {
		
		[SerializeField, Header("Matt FXs")]
		private List<ParticleSystem> _jetpackFXs;
		[SerializeField, Header("Jetpack")]
		private AudioClip _jetpackAudio;
		[SerializeField]
		private AudioClip _jetpackEndAudio;

		private AudioSource _audio;
		private bool jetpackActivated = false;
		private bool jetpackMalfunctioning = false;
	


		protected CharacterManager _characterManager;


		public override void Init () {
			base.Init();

			// CharacterManager is looked up on this same object.
			_characterManager = transform.GetComponent(typeof(CharacterManager)) as CharacterManager;
			_audio = transform.GetComponent(typeof(AudioSource)) as AudioSource;
		}

		void Update() {
			if (GameManager.State == GameManager.States.Playing) {
				CheckJetpackFXs();
				CheckJetpackMalfunction();
			}
		}

		private void CheckJetpackFXs() {
			if (!jetpackMalfunctioning) {
				if (!jetpackActivated && GameManager.InputDeviceController.PlayerInputProfile.SpecialMove.IsPressed && _characterManager.CharacterController.State == CSCharacterController.States.InAir) {
					ToggleJetpackFXs(true);
				} else if (jetpackActivated && (!GameManager.InputDeviceController.PlayerInputProfile.SpecialMove.State || _characterManager.CharacterController.State == CSCharacterController.States.Grounded)) {
					ToggleJetpackFXs(false);
				}
			} else {
				if (_characterManager.CharacterController.State == CSCharacterController.States.Grounded || !GameManager.InputDeviceController.PlayerInputProfile.SpecialMove.State) {
					// Stopping by name matches the name-based StartCoroutine call, so the flicker
					// halts mid-sequence and the flag is cleared here instead.
					StopCoroutine("JetpackMalfunction");
					ToggleJetpackFXs(false);
					jetpackMalfunctioning = false;
				}
			}
		}

		private void CheckJetpackMalfunction() {
			// The flicker clears both flags when it ends, so if the button is still held in the
			// air with energy below 30, the next frames turn the jetpack back on and restart the
			// flicker, repeating every 2.2 seconds.
			if (!jetpackMalfunctioning && jetpackActivated && _characterManager.CharacterHealth.CurrentEnergy < 30) {
				StartCoroutine("JetpackMalfunction");
			}
		}

		private void ToggleJetpackFXs(bool status) {
			// Both branches check the current flag, so repeated calls with the same status don't
			// restart the particles or sound.
			if (status && !jetpackActivated) {
				jetpackActivated = true;
				_jetpackFXs.ForEach(fx => {
					fx.Play();
				});
				if (_audio.clip != _jetpackAudio) {
					_audio.clip = _jetpackAudio;
				}
				_audio.Play();
			} else if (!status && jetpackActivated) {
				jetpackActivated = false;
				// On the ground, particles are cleared at once; in the air they are only stopped,
				// so those already emitted play out.
				if (_characterManager.CharacterController.State == CSCharacterController.States.Grounded) {
					_jetpackFXs.ForEach(fx => {
						fx.Stop();
						fx.Clear();
					});
				} else {
					_jetpackFXs.ForEach(fx => {
						fx.Stop();
					});
				}
				_audio.Stop();
				// PlayOneShot plays the end clip without replacing the loop clip set on the
				// source.
				_audio.PlayOneShot(_jetpackEndAudio);
			}
		}

		private IEnumerator JetpackMalfunction() {
			jetpackMalfunctioning = true;
			ToggleJetpackFXs(false);
			yield return new WaitForSeconds(0.3f);
			ToggleJetpackFXs(true);
			yield return new WaitForSeconds(0.4f);
			ToggleJetpackFXs(false);
			yield return new WaitForSeconds(0.3f);
			ToggleJetpackFXs(true);
			yield return new WaitForSeconds(0.4f);
			ToggleJetpackFXs(false);
			yield return new WaitForSeconds(0.3f);
			ToggleJetpackFXs(true);
			yield return new WaitForSeconds(0.5f);
			ToggleJetpackFXs(false);
			jetpackMalfunctioning = false;
		}
		
	}
	
}
