/*
 * Tests the quest helpers: a destruction counter that completes a quest, a delayed quest-state
 * setter, and a tracker that runs actions for each state. Each test first calls Manager to
 * register a database holding one quest in a chosen starting state. It then builds the component
 * under test, inactive where its fields must be set before it enables. Time advances through
 * Engine.Frames, and the test checks QuestLog states or the actions recorded in a list.
 */
using System;
using System.Collections.Generic;
using CrossingSouls;
using CrossingSouls.Quest;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Events;
using Xunit;
using static Tests.Dialogue.DialogueKit;

namespace Tests.Dialogue
{
    public class QuestTests : EngineTest
    {
        /// <summary>The Dialogue Manager with its quest tracker and a database holding the quest.</summary>
        static void Manager(string quest, string state)
        {
            var dm = new GameObject("Dialogue Manager");
            dm.AddComponent<DialogueSystemController>();
            dm.AddComponent<QuestTrackerController>();
            // The database holds a single quest with id 1. Its starting state string decides what
            // QuestLog.GetQuestState reports before any test step changes it.
            var db = Database("Quests");
            Quest(db, 1, quest, state);
            DialogueManager.AddDatabase(db);
        }

        /// <summary>Something destructible, as far as the quest objective sees it: it raises OnDestroy when destroyed.</summary>
        class Breakable : MonoBehaviour, IDestructible
        {
            /// <summary>
            /// Destroy passes null for the position. The tests only rely on the event firing, not
            /// on its argument.
            /// </summary>
            public event Action<ObjectWorldPosition> OnDestroy;
            public void Destroy() { OnDestroy(null); }
        }

        static Breakable Objective(string quest)
        {
            var go = new GameObject("Vase");
            // The object stays inactive while questName is written, so the QuestObjective already
            // knows its quest when it enables. Breakable is added first, so it exists by then too.
            go.SetActive(false);
            var b = go.AddComponent<Breakable>();
            Set(go.AddComponent<QuestObjective>(), "questName", quest);
            go.SetActive(true);
            return b;
        }

        [Fact]
        public void Destroying_the_last_objective_completes_the_active_quest_after_the_delay()
        {
            Manager("Q_Vases", "active");
            // Two objectives belong to Q_Vases and one to Q_Other. With max 2, only the second
            // Q_Vases destruction should bring the count to its limit.
            var vases = new[] { Objective("Q_Vases"), Objective("Q_Vases"), Objective("Q_Other") };
            var go = new GameObject("Quest");
            // Kept inactive so that questName, max and delay are all in place before the component
            // enables.
            go.SetActive(false);
            var quest = go.AddComponent<DestrucctionQuest>();
            quest.questName = "Q_Vases";
            quest.max = 2;
            quest.delay = 0.5f;
            go.SetActive(true);

            // After one matching destruction and one from another quest, the count stands at 1 of
            // 2. So the quest is still Active 60 frames later.
            vases[0].Destroy();
            vases[2].Destroy();                                // another quest's objective does not count
            Engine.Frames(60);
            Assert.Equal(QuestState.Active, QuestLog.GetQuestState("Q_Vases"));

            vases[1].Destroy();
            // This destruction brings the count to 2. The first 20 frames fall short of the 0.5 s
            // delay and the next 20 pass it, so Success appears only at the second check.
            Engine.Frames(20);
            Assert.Equal(QuestState.Active, QuestLog.GetQuestState("Q_Vases"));
            Engine.Frames(20);
            Assert.Equal(QuestState.Success, QuestLog.GetQuestState("Q_Vases"));
        }

        [Fact]
        public void Count_reached_while_the_quest_is_not_active_leaves_it_alone()
        {
            Manager("Q_Idle", "unassigned");
            var vase = Objective("Q_Idle");
            // The component is added active and its fields are set afterwards. Reaching the count
            // of 1 while the quest is unassigned must leave that state unchanged, even with a zero
            // delay.
            var quest = new GameObject("Quest").AddComponent<DestrucctionQuest>();
            quest.questName = "Q_Idle";
            quest.max = 1;
            quest.delay = 0f;

            vase.Destroy();
            Engine.Frames(5);
            Assert.Equal(QuestState.Unassigned, QuestLog.GetQuestState("Q_Idle"));
        }

        [Fact]
        public void Activator_sets_the_quest_state_after_its_delay()
        {
            Manager("Q_Door", "active");
            var activable = new GameObject("Door quest").AddComponent<QuestActivable>();
            Set(activable, "questName", "Q_Door");
            Set(activable, "questState", QuestState.Success);
            activable.delay = 0.5f;

            // Active starts the delay. The same 20 and 40 frame checks show the state still Active
            // before 0.5 s and Success after it.
            activable.Active();
            Engine.Frames(20);
            Assert.Equal(QuestState.Active, QuestLog.GetQuestState("Q_Door"));
            Engine.Frames(20);
            Assert.Equal(QuestState.Success, QuestLog.GetQuestState("Q_Door"));
        }

        [Fact]
        public void Tracker_objects_run_the_actions_of_the_state_their_quest_enters()
        {
            Manager("Q_Bridge", "active");
            var log = new List<string>();
            var go = new GameObject("Bridge");
            // The tracker is built inactive, so its quest name and state actions exist before it
            // enables and first reads the quest.
            go.SetActive(false);
            var tracker = go.AddComponent<QuestTrackerObject>();
            Set(tracker, "questName", "Q_Bridge");
            tracker.stateActions = new List<StateActionQuest>
            {
                Action(QuestState.Active, () => log.Add("active")),
                Action(QuestState.Success, () => log.Add("success")),
            };
            go.SetActive(true);
            Engine.Frames(2);
            Assert.Equal(new[] { "active" }, log);              // the state found a frame after OnEnable

            // A state change for the tracked quest runs the matching action at once, with no
            // frames needed. A change for another quest adds nothing to the log.
            QuestTrackerController.UpdateQuestState("Q_Bridge", QuestState.Success);
            Assert.Equal(new[] { "active", "success" }, log);
            QuestTrackerController.UpdateQuestState("Q_Other", QuestState.Success);
            Assert.Equal(2, log.Count);

            // disabled and enabled again, it still hears the changes
            go.SetActive(false);
            go.SetActive(true);
            Engine.Frames(2);
            log.Clear();
            // The log is cleared after the re-enable frames, dropping whatever the re-enable ran
            // for the current Success state. Setting the state through QuestLog then has to reach
            // the tracker on its own.
            QuestLog.SetQuestState("Q_Bridge", QuestState.Active);
            Assert.Equal(new[] { "active" }, log);
        }

        /// <summary>
        /// Wraps a lambda in a UnityEvent, so a test can build the tracker's list of state actions
        /// inline.
        /// </summary>
        static StateActionQuest Action(QuestState state, UnityAction call)
        {
            var e = new UnityEvent();
            e.AddListener(call);
            return new StateActionQuest { questState = state, action = e };
        }
    }
}
