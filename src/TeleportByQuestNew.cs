/*
 * The same quest-driven teleport as TeleportByQuest, but built directly on BaseOnState with its
 * own fade fields, which default to one second. It always passes false where TeleportByQuest
 * passes its loading flag.
 */
using CrossingSouls.Player;
using PixelCrushers.DialogueSystem;
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class TeleportByQuestNew : BaseOnState
{
    [QuestPopup(true)]
    public string quest;
    public List<QuestStateToLevel> statesToLevel;
    [Range(0.0f, 3.0f)]
    public float fadeInTime = 1f;
    [Range(0.0f, 3.0f)]
    public float fadeOutTime = 1f;
    /// <summary>
    /// Returns the first statesToLevel entry whose state equals the quest's current state, or
    /// List.Find's default when none does.
    /// </summary>
    public QuestStateToLevel GetLevelByState(string quest)
    {
        QuestState qs = QuestLog.GetQuestState(quest);

        return statesToLevel.Find(x => x.state == qs);
    }

    protected override void Execute()
    {
        if (CanTelport())
        {
            var info = GetLevelByState(quest).teleportInfo;
            // An entry with no teleportInfo loads nothing.
            if (info != null)
            {
                GameManager.SceneController.LoadLevelByID(info.teleportDestination, info.onlySceneName, false,
                    fadeInTime, fadeOutTime);
            }
        }
    }

    /// <summary>
    /// Passes only when the collider matches "Player" and "InteractiveArea", the active realm is
    /// Living, and the controller is Grounded or InAir. The right side of &amp;= is evaluated whole, so
    /// the || pair acts as one condition.
    /// </summary>
    private bool CanTelport()
    {
        bool value = true;
        value &= _collider2D.CompareTagAndLayer("Player", "InteractiveArea");
        value &= GameManager.RealmManager.ActiveRealm == Realms.Living;
        value &=
        PlayerManager.Instance.ActiveCharacter.CharacterController.State == CSCharacterController.States.Grounded
        || PlayerManager.Instance.ActiveCharacter.CharacterController.State == CSCharacterController.States.InAir;
        return value;
    }

}
