/*
 * Stores the Animator controller asset for an actor's animated dialogue portrait; the component
 * acts on nothing itself and only holds this reference for the inspector.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PixelCrushers.DialogueSystem
{
	[AddComponentMenu("Dialogue System/UI/Unity UI/Dialogue/Animated Portrait")]
	public class AnimatedPortrait : MonoBehaviour
	{

		/// <summary>
		/// Animator controller that runs this actor's animated portrait. It should animate an Image component, not a SpriteRenderer.
		/// </summary>
		[Tooltip("Animator controller that runs this actor's animated portrait. It should animate an Image component, not a SpriteRenderer.")]
		public UnityEngine.RuntimeAnimatorController animatorController;

	}

}
