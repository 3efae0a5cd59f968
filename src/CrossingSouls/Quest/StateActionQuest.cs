using UnityEngine.Events;
using PixelCrushers.DialogueSystem;

namespace CrossingSouls.Quest
{
    /// <summary>
    /// What a QuestTrackerObject does when its quest enters questState.
    /// </summary>
    [System.Serializable]
    public class StateActionQuest
    {
        public QuestState questState;
        public UnityEvent action;
    }
}
