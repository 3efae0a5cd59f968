/// <summary>
/// The heroes. (int) indexes the HUD's icon slots; ToString is the hero's child object name and a Lua string.
/// </summary>
public enum CharacterNames
{
    Chris,
    Matt,
    Charlie,
    BigJoe,
    Kevin,
    Kan,
    NULL
}
