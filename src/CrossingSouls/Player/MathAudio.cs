/*
 * Declares a character audio component that adds nothing to CharacterAudio.
 */
using UnityEngine;

namespace CrossingSouls.Player {
	public class MathAudio : CharacterAudio {
		
	}
}
