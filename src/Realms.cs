/// <summary>
/// The two realms: the living world and the Duat. RealmManager takes them modulo 2; the names are parsed from Lua
/// and cutscene strings and printed into save keys.
/// </summary>
public enum Realms
{
    Living,
    Duat
}
