/*
 * Sends the enemy's name, maximum and current health and a display time (3 by default) to the HUD
 * health display, then ends immediately.
 */
using UnityEngine;
using ParadoxNotion.Design;
using NodeCanvas.Framework;
using CrossingSouls.HUD;


using CrossingSouls;
using CrossingSouls.Player;

public class UpdateEnemyHealthBar : ActionTask {

    public BBParameter<string> enemyName;
    public BBParameter<float> maxHealth;
    public BBParameter<float> currentHealth;
    public BBParameter<float> time = 3;
        
    protected override void OnExecute() {
        base.OnExecute();
        HUDController.EnemyHealth.ShowHealth(enemyName.value,maxHealth.value, currentHealth.value, time.value, false);
        EndAction();
    }
}
