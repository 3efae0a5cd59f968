/*
 * Holds per-actor subtitle, subtitle-reminder and response-menu controls that replace the Unity UI
 * dialogue defaults, and hides all three when the scene starts.
 */
using UnityEngine;


namespace PixelCrushers.DialogueSystem
{
    [AddComponentMenu("Dialogue System/UI/Unity UI/Dialogue/Override/Override Unity UI Dialogue Controls")]
	public class OverrideUnityUIDialogueControls : MonoBehaviour
	{

		/// <summary>
		/// Use these controls when playing subtitles through this actor.
		/// </summary>
		[Tooltip("Use these controls when playing subtitles through this actor")]
		public UnityUISubtitleControls subtitle = null;

		/// <summary>
		/// Use these controls when showing subtitle reminders for actor.
		/// </summary>
		[Tooltip("Use these controls when showing subtitle reminders for actor")]
		public UnityUISubtitleControls subtitleReminder = null;

		/// <summary>
		/// Use these controls when showing a response menu involving this actor.
		/// </summary>
		[Tooltip("Use these controls when showing a response menu involving this actor")]
		public UnityUIResponseMenuControls responseMenu = null;

		/// <summary>
		/// Each assigned control is deactivated at start so none is visible until used; unassigned
		/// fields are skipped. The method is virtual so subclasses can extend it.
		/// </summary>
		public virtual void Start()
		{
			if (subtitle != null) subtitle.SetActive(false);
			if (subtitleReminder != null) subtitleReminder.SetActive(false);
			if (responseMenu != null) responseMenu.SetActive(false);
		}

	}

}
