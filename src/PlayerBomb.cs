/*
 * Bomb subtype that adds nothing and inherits all its behavior.
 */
using CrossingSouls;
using CrossingSouls.Entity.Enemies;
using CrossingSouls.Player;
using DG.Tweening;
using UnityEngine;

public class PlayerBomb : Bomb {
}
