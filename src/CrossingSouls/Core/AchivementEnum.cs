namespace CrossingSouls.Core
{
    /// <summary>
    /// The achievements; each name is the achievement's id on the platform (and name + "_STATS" its stat).
    /// </summary>
    public enum AchivementEnum
    {
        ACHI_HIS_1, ACHI_HIS_2, ACHI_HIS_3, ACHI_HIS_4, ACHI_HIS_5, ACHI_HIS_6, ACHI_HIS_7, ACHI_HIS_8,
        ACHI_HIS_9, ACHI_HIS_10, ACHI_HIS_11, ACHI_HIS_12, ACHI_HIS_13, ACHI_HIS_14, ACHI_HIS_15, ACHI_HIS_16,
        ACHI_INV_VHS, ACHI_INV_CARTRIDGES, ACHI_INV_CASSETTES, ACHI_INV_SECRET_FILES, ACHI_INV_PROFILES,
        ACHI_EXPL_1, ACHI_EXPL_2, ACHI_EXPL_3, ACHI_EXPL_4, ACHI_EXPL_5, ACHI_EXPL_6, ACHI_EXPL_7, ACHI_EXPL_8,
        ACHI_EXPL_9, ACHI_EXPL_10, ACHI_EXPL_11
    }
}
