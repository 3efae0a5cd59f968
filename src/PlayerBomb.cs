using CrossingSouls;
using CrossingSouls.Entity.Enemies;
using CrossingSouls.Player;
using CrossingSouls.PlayerCharacterization;
using DG.Tweening;
using UnityEngine;

public class PlayerBomb : Bomb {
}
