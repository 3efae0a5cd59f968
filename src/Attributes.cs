/// <summary>
/// What a pickup restores on the active character (RecoveryItem): its energy or its health.
/// </summary>
public enum Attributes
{
    Energy,
    Health
}
