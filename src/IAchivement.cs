using CrossingSouls.Core;

/// <summary>
/// An achievements backend (the platform's, or none).
/// </summary>
public interface IAchivement
{
    void UnlockAchivement(AchivementEnum achivement);
    void ResetAchivements();
}
