/*
 * Base for teleports that holds the inspector settings its subclasses share. These are the loading
 * flag, the origin name collected by TeleportsScene, the destination, an optional conversation,
 * entry and exit facing, and fade times from 0 to 3.
 */
using UnityEngine;

public class TeleportObject : BaseOnState
{
    [Header("Behaviour")]
    public bool loading;

    [Header("ExitPoint Config")]
    public string originName;
    [Tooltip("Level al que sera llevado el Personaje")]
    public int level;

    [Header("Destination")]
    public TeleportInfo teleportInfo;

    [Header("Charlie Dialogue")]
    [PixelCrushers.DialogueSystem.ConversationPopup(true)]
    public string conversation;

    [Header("Movement Direction")]
    public ViewingDirections enterViewDirection;
    public ViewingDirections exitViewDirection;

    [Range(0.0f, 3.0f)]
    public float fadeInTime = 0.25f;
    [Range(0.0f, 3.0f)]
    public float fadeOutTime = 0.25f;

    /// <summary>
    /// Empty here, so a plain TeleportObject does nothing when triggered.
    /// </summary>
    protected override void Execute()
    {
    }
}
