/*
 * Checks whether an enemy can engage the active player character, requiring the enemy's sprite to
 * be visible to a camera, the player to be on a compatible level, and a clear sight line. The
 * active character is cached and refreshed through a static event when the player switches
 * characters. On success the player's shadow Transform is written to a blackboard variable for
 * later tasks.
 */
using CrossingSouls;
using CrossingSouls.Entity.Enemies;
using CrossingSouls.Player;
using CrossingSouls.TileDev;
using ParadoxNotion.Design;
using UnityEngine;
using NodeCanvas.Framework;

[Category("✫ Crossing Souls")]
[Description("Check if player is in my level and I'm seeing it (no walls)")]
public class PlayerAccesible : ConditionTask<EnemyManager> {


    [SerializeField]
    [BlackboardOnly]
    public BBParameter<Transform> saveAs;
    public BBParameter<LayerMask> unityLayerMask;
    public BBParameter<string> tk2dLayer;

    CharacterManager _activeCharacter;
    TileManager _tileManager;


    protected override string OnInit() {        
        // A static event, so the handler keeps _activeCharacter current after a character switch.
        PlayerManager.OnActiveCharacterChanged += OnActiveCharacterChangedHandler;
        LinkActiveCharacter();
        _tileManager = UnityEngine.Object.FindObjectOfType(typeof(TileManager)) as TileManager;
        return base.OnInit();
    }

    void OnActiveCharacterChangedHandler(CharacterManager newCharacter) {
        LinkActiveCharacter();
    }


    protected override bool OnCheck() {
        // The visibility and level tests short-circuit before the more costly line-of-sight test.
        if(ImVisibleFromCamera() && PlayerInSameLevel() && ICanSeeThePlayer()) {
            return EndCheckWithStatus(true);
        }
        return EndCheckWithStatus(false);
    }

    void LinkActiveCharacter() {
        _activeCharacter = PlayerManager.Instance.ActiveCharacter;
    }

    bool PlayerInSameLevel() {
        // Shadow levels must match, and the player's current level may be at most one above the
        // enemy's; with enemy level 2, player levels up to 3 pass and 4 fails.
        return _activeCharacter.Parent.PlayerWorldPosition.ShadowLevel == agent.EnemyController.ObjectWorldPosition.ShadowLevel &&
                _activeCharacter.Parent.PlayerWorldPosition.CurrentLevel <= agent.EnemyController.ObjectWorldPosition.CurrentLevel + 1;
    }

    bool ImVisibleFromCamera() {
        return agent.EnemyController.ObjectWorldPosition.SpriteRenderer.isVisible;
    }

    bool ICanSeeThePlayer() {
        // Traces from the enemy's shadow position to the player's, so height on the sprite does
        // not affect the result.
        return Tk2dPhysics.SignOfView(_tileManager, agent.EnemyController.ObjectWorldPosition.ShadowTransform.position, _activeCharacter.Parent.PlayerWorldPosition.ShadowTransform.position,
                                      agent.EnemyController.ObjectWorldPosition.ShadowLevel, unityLayerMask.value, tk2dLayer.value);
    }

    /// <summary>
    /// Only success writes saveAs; a failed check leaves the previous value in place.
    /// </summary>
    bool EndCheckWithStatus(bool status) {
        if (status)
            saveAs.value = _activeCharacter.Parent.PlayerWorldPosition.ShadowTransform;

        return status;
        
    }
}
