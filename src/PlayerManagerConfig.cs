/*
 * ScriptableObject asset holding the character setups for the Living and Duat realms, plus flags
 * for switching and for owning the Duat stone. Add and Remove pick the list by realm and ignore
 * any other realm value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PlayerManagerConfig : ScriptableObject
{
    public List<CharacterConfig> livingCharacters;
    public List<CharacterConfig> duatCharacters;
    public bool canSwitch;
    public bool hasDuatStone;
	
	/// <summary>
	/// The parameterless constructor creates empty lists, so Add works on a fresh instance.
	/// </summary>
	public PlayerManagerConfig()
	{
		livingCharacters = new List<CharacterConfig>();
        duatCharacters = new List<CharacterConfig>();
    }

    /// <summary>
    /// The given lists are stored themselves, not copied, so later Add or Remove calls also change
    /// the caller's lists.
    /// </summary>
    public PlayerManagerConfig(List<CharacterConfig> living, List<CharacterConfig> duat, bool canSwitch, bool hasDuatStone)
	{
		this.livingCharacters = living;
		this.duatCharacters = duat;
		this.canSwitch = canSwitch;
		this.hasDuatStone = hasDuatStone;
	}
    
	/// <summary>
	/// There is no duplicate check: adding the same character twice gives two entries.
	/// </summary>
	public void Add(CharacterConfig newChar, Realms realm)
	{
        switch (realm)
        {
            case Realms.Living:
                {
                    livingCharacters.Add(newChar);
                    break;
                }
            case Realms.Duat:
                {
                    duatCharacters.Add(newChar);
                    break;
                }
            default:
                break;
        }
	}
	
	/// <summary>
	/// Same as the other Add, but it builds the CharacterConfig from the passed values.
	/// </summary>
	public void Add(CharacterNames name, bool canAttack, bool canSpecialMove, bool canEvade, Realms realm)
	{
        switch (realm)
        {
            case Realms.Living:
                {
                    livingCharacters.Add(new CharacterConfig(name, canAttack, canSpecialMove, canEvade));
                    break;
                }
            case Realms.Duat:
                {
                    duatCharacters.Add(new CharacterConfig(name, canAttack, canSpecialMove, canEvade));
                    break;
                }
            default:
                break;
        }
	}
	
	/// <summary>
	/// RemoveAll drops every entry with that name, so duplicates go together; a name that is not
	/// present changes nothing.
	/// </summary>
	public void Remove(CharacterNames n, Realms realm)
	{
        switch (realm)
        {
            case Realms.Living:
                {
                    livingCharacters.RemoveAll((x => x.name == n));
                    break;
                }
            case Realms.Duat:
                {
                    duatCharacters.RemoveAll((x => x.name == n));
                    break;
                }
            default:
                break;
        }
	}
}
