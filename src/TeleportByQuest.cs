/*
 * A teleport whose destination follows a Dialogue System quest. On trigger it reads the quest's
 * current state, finds the matching entry in statesToLevel and loads that level, passing the
 * inherited loading flag and fades. It sets no facing and starts no conversation.
 */
using CrossingSouls.Player;
using PixelCrushers.DialogueSystem;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class TeleportByQuest : TeleportObject
{
    [QuestPopup(true)]
    public string quest;
    public List<QuestStateToLevel> statesToLevel;

    /// <summary>
    /// Returns the first entry whose state equals the quest's current state; List.Find yields the
    /// type's default when none matches. Execute passes the quest field as the argument.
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
                GameManager.SceneController.LoadLevelByID(info.teleportDestination, info.onlySceneName, loading,
                    fadeInTime, fadeOutTime);
            }
        }
    }

    /// <summary>
    /// Requires the Player/InteractiveArea collider match, the Living realm, and a Grounded or InAir
    /// controller. The right side of &amp;= is evaluated whole, so the || pair acts as one
    /// condition.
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
