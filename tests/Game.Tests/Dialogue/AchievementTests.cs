/*
 * Checks the achievement path to Steam: InteractiveAchivement components unlocking a plain and a
 * counted achievement, and a dialogue sequence command unlocking one by name. A counted
 * achievement keeps its amount both in Achivement.achivements and in a Steam stat. The test
 * compares both against a baseline read first, because these totals live in shared state.
 */
using CrossingSouls.Core;
using Steamworks;
using UnityEngine;
using Xunit;
using static Tests.Dialogue.DialogueKit;

namespace Tests.Dialogue
{
    public class AchievementTests : EngineTest
    {
        /// <summary>
        /// Builds a bare GameObject holding only the component; its name is what the
        /// once-per-object rule below keys on.
        /// </summary>
        static InteractiveAchivement Trophy(string name, AchivementEnum achivement)
        {
            var a = new GameObject(name).AddComponent<InteractiveAchivement>();
            a.achivement = achivement;
            return a;
        }

        /// <summary>
        /// Reads a Steam integer stat; the success flag returned by GetStat is not checked.
        /// </summary>
        static int Stat(string name)
        {
            int value;
            SteamUserStats.GetStat(name, out value);
            return value;
        }

        [Fact]
        public void Interactive_object_unlocks_its_achievement_through_steam_once_per_object_name()
        {
            Game(GameManager.States.InGameCutscene);
            Assert.IsType<SteamController>(GameManager.AchivementController);

            Trophy("Statue", AchivementEnum.ACHI_EXPL_2).UnlockAchivement();
            bool achieved;
            Assert.True(SteamUserStats.GetAchievement("ACHI_EXPL_2", out achieved) && achieved);

            // a counted achievement: its stat counts one per object, whatever the number of uses
            int before = Achivement.achivements[AchivementEnum.ACHI_INV_PROFILES].currentAmount;
            // The same object is used twice, and the stat must still rise by one only.
            var poster = Trophy("Poster", AchivementEnum.ACHI_INV_PROFILES);
            poster.UnlockAchivement();
            poster.UnlockAchivement();
            Assert.Equal(before + 1, Stat("ACHI_INV_PROFILES_STATS"));
            Trophy("Poster", AchivementEnum.ACHI_INV_PROFILES).UnlockAchivement();   // same name: already done
            Assert.Equal(before + 1, Stat("ACHI_INV_PROFILES_STATS"));
            // A different name counts again, so the baseline plus two shows up in both the stat
            // and the in-game amount.
            Trophy("Poster (1)", AchivementEnum.ACHI_INV_PROFILES).UnlockAchivement();
            Assert.Equal(before + 2, Stat("ACHI_INV_PROFILES_STATS"));
            Assert.Equal(before + 2, Achivement.achivements[AchivementEnum.ACHI_INV_PROFILES].currentAmount);
            Assert.False(SteamUserStats.GetAchievement("ACHI_INV_PROFILES", out achieved));
        }

        [Fact]
        public void Sequence_unlocks_an_achievement_by_name_and_a_wrong_name_is_reported()
        {
            Game(GameManager.States.InGameCutscene);
            var logs = Logs();
            // Two commands in one sequence: the first unlocks by id, and the second names no
            // achievement. That second command must log an exception while the conversation stays
            // active.
            Say("UnlockAchivement(ACHI_HIS_5); UnlockAchivement(ACHI_NOPE)");
            Engine.Frames(2);

            bool achieved;
            Assert.True(SteamUserStats.GetAchievement("ACHI_HIS_5", out achieved) && achieved);
            Assert.Contains(logs, l => l.StartsWith("Exception") && l.Contains("El ID del logro no es correcto"));
            Assert.True(PixelCrushers.DialogueSystem.DialogueManager.IsConversationActive);
        }
    }
}
