using System;
using PixelCrushers.DialogueSystem;

/// <summary>
/// A quest state and where to teleport when the quest is in it (TeleportByQuest, LoadSceneByQuestOnState).
/// A struct: List.Find gives the default (null teleportInfo) when no state matches.
/// </summary>
[Serializable]
public struct QuestStateToLevel
{
    public QuestState state;
    public TeleportInfo teleportInfo;
}
