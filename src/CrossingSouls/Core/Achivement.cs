/*
 * Holds one achievement's progress in a serializable record, and keeps a shared static table with
 * one preset record per achievement ID. A record is either a plain flag or a counter. Countable
 * entries start at 0 with a target, plain ones hold -1 in both counts, and every entry starts with
 * achive false.
 */
using System.Collections.Generic;
using VoxelBusters.RuntimeSerialization;

namespace CrossingSouls.Core
{
    [RuntimeSerializable(true, true)]
    public class Achivement
    {
        /// KEEP CURRENT AMOUNT -1 or objective = -1 If is not countable

        public AchivementEnum achivementID;
        /// <summary>
        /// Set once the achievement is earned; both constructors leave it false.
        /// </summary>
        public bool achive;
        public int currentAmount;
        public  int objective;
        /// <summary>
        /// Leaves both counts at 0 rather than -1, so a record built this way looks countable until
        /// its fields are filled in.
        /// </summary>
        public Achivement() { }
        /// <summary>
        /// The -1 defaults mean a call with only an ID produces a non-countable record.
        /// </summary>
        public Achivement(AchivementEnum achivementID , int currentAmount = -1 , int objective = -1)
        {
            this.achivementID = achivementID;
            this.currentAmount = currentAmount;
            this.objective = objective;
            this.achive = false;
        }

        /// <summary>
        /// One static table shared by every reader, so changing a record's fields here changes it
        /// for all callers. It holds 32 entries: 16 history, 5 inventory and 11 explorer. For
        /// example, ACHI_INV_PROFILES starts at 0 of 28 and ACHI_EXPL_4 at 0 of 6, while ACHI_HIS_1
        /// holds -1 and -1.
        /// </summary>
        public static Dictionary<AchivementEnum, Achivement> achivements = new Dictionary<AchivementEnum, Achivement>()
        {
            //History
            {AchivementEnum.ACHI_HIS_1, new Achivement(AchivementEnum.ACHI_HIS_1)},
            {AchivementEnum.ACHI_HIS_2, new Achivement(AchivementEnum.ACHI_HIS_2)},
            {AchivementEnum.ACHI_HIS_3, new Achivement(AchivementEnum.ACHI_HIS_3)},
            {AchivementEnum.ACHI_HIS_4, new Achivement(AchivementEnum.ACHI_HIS_4)},
            {AchivementEnum.ACHI_HIS_5, new Achivement(AchivementEnum.ACHI_HIS_5)},
            {AchivementEnum.ACHI_HIS_6, new Achivement(AchivementEnum.ACHI_HIS_6)},
            {AchivementEnum.ACHI_HIS_7, new Achivement(AchivementEnum.ACHI_HIS_7)},
            {AchivementEnum.ACHI_HIS_8, new Achivement(AchivementEnum.ACHI_HIS_8)},
            {AchivementEnum.ACHI_HIS_9, new Achivement(AchivementEnum.ACHI_HIS_9)},
            {AchivementEnum.ACHI_HIS_10, new Achivement(AchivementEnum.ACHI_HIS_10)},
            {AchivementEnum.ACHI_HIS_11, new Achivement(AchivementEnum.ACHI_HIS_11)},
            {AchivementEnum.ACHI_HIS_12, new Achivement(AchivementEnum.ACHI_HIS_12)},
            {AchivementEnum.ACHI_HIS_13, new Achivement(AchivementEnum.ACHI_HIS_13)},
            {AchivementEnum.ACHI_HIS_14, new Achivement(AchivementEnum.ACHI_HIS_14)},
            {AchivementEnum.ACHI_HIS_15, new Achivement(AchivementEnum.ACHI_HIS_15)},
            {AchivementEnum.ACHI_HIS_16, new Achivement(AchivementEnum.ACHI_HIS_16)},
            //Inventory
            {AchivementEnum.ACHI_INV_VHS, new Achivement(AchivementEnum.ACHI_INV_VHS, 0, 7)},
            {AchivementEnum.ACHI_INV_CARTRIDGES, new Achivement(AchivementEnum.ACHI_INV_CARTRIDGES, 0, 7)},
            {AchivementEnum.ACHI_INV_CASSETTES, new Achivement(AchivementEnum.ACHI_INV_CASSETTES, 0, 7)},
            {AchivementEnum.ACHI_INV_SECRET_FILES, new Achivement(AchivementEnum.ACHI_INV_SECRET_FILES, 0, 7)},
            {AchivementEnum.ACHI_INV_PROFILES, new Achivement(AchivementEnum.ACHI_INV_PROFILES, 0, 28)},
            //Explorer
            {AchivementEnum.ACHI_EXPL_1, new Achivement(AchivementEnum.ACHI_EXPL_1)},
            {AchivementEnum.ACHI_EXPL_2, new Achivement(AchivementEnum.ACHI_EXPL_2)},
            {AchivementEnum.ACHI_EXPL_3, new Achivement(AchivementEnum.ACHI_EXPL_3)},
            {AchivementEnum.ACHI_EXPL_4, new Achivement(AchivementEnum.ACHI_EXPL_4,0,6)},
            {AchivementEnum.ACHI_EXPL_5, new Achivement(AchivementEnum.ACHI_EXPL_5)},
            {AchivementEnum.ACHI_EXPL_6, new Achivement(AchivementEnum.ACHI_EXPL_6)},
            {AchivementEnum.ACHI_EXPL_7, new Achivement(AchivementEnum.ACHI_EXPL_7,0,6)},
            {AchivementEnum.ACHI_EXPL_8, new Achivement(AchivementEnum.ACHI_EXPL_8)},
            {AchivementEnum.ACHI_EXPL_9, new Achivement(AchivementEnum.ACHI_EXPL_9)},
            {AchivementEnum.ACHI_EXPL_10, new Achivement(AchivementEnum.ACHI_EXPL_10)},
            {AchivementEnum.ACHI_EXPL_11, new Achivement(AchivementEnum.ACHI_EXPL_11,0,3)}
        };
    }
}
