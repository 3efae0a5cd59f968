/*
 * Serializable record of one character's name and whether it may attack, use its special move and
 * evade. It is filled either from explicit values or copied from a CharacterManager's current
 * fields.
 */
using CrossingSouls.Player;
using System;

[Serializable]
public class CharacterConfig{
	
	public CharacterNames name;
	public bool canAttack;
	public bool canSpecialMove;
	public bool canEvade;
	
	public CharacterConfig(CharacterNames name, bool canAttack, bool canSpecialMove, bool canEvade)
	{
		this.name = name;
		this.canAttack = canAttack;
		this.canSpecialMove = canSpecialMove;
		this.canEvade = canEvade;
	}

    public CharacterConfig(CharacterManager cm)
    {
        this.name = cm.CharacterName;
        this.canAttack = cm.canAttack;
        this.canSpecialMove = cm.canSpecialMove;
        this.canEvade = cm.canEvade;
    }
}
