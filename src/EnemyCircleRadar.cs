/*
 * Spinning radar cone for an enemy. While the game is Playing, it turns by speed degrees per
 * second. When the active player is in range, inside the cone and in sight, it sets the enemy AI's
 * PlayerSpotted blackboard value to true, stops turning and points at the player. A player in
 * range but outside the cone sets that value to false, and the radar deactivates itself when its
 * enemy is killed.
 */
using UnityEngine;

public class EnemyCircleRadar : MonoBehaviour
{
    #region Constants

    /// <summary>
    /// Cone width in degrees at a y scale of 1; the check uses half of it times localScale.y, so a
    /// y scale of 2 allows 90 degrees either side.
    /// </summary>
    const float spriteAngles = 90f;
    const string blackboardVariable = "PlayerSpotted";

    #endregion

    #region Inspector

    [SerializeField]
    float speed;

    [SerializeField]
    bool inverse;

	//--------------------------------
	//To change depending on what to detect
	//--------------------------------
	[SerializeField]
    LayerMask unityLayerMask;

    [SerializeField]
    string tk2dLayer;

    #endregion

    #region Private vars

    CrossingSouls.Entity.Enemies.EnemyManager _enemyManager;
    CrossingSouls.TileDev.TileManager _tileManager;
    Vector2 _playerDirection;
    Vector2 _radarDirection;
    float _distance;
    float _actualSpeed;

    #endregion

    void Awake()
    {
        _enemyManager = GetComponentInParent(typeof(CrossingSouls.Entity.Enemies.EnemyManager))
            as CrossingSouls.Entity.Enemies.EnemyManager;
        _tileManager = FindObjectOfType(typeof(CrossingSouls.TileDev.TileManager))
            as CrossingSouls.TileDev.TileManager;
    }

    protected virtual void OnEnable()
    {
        _enemyManager.OnEnemyKilled -= OnEnemyKilledHandler;
        _enemyManager.OnEnemyKilled += OnEnemyKilledHandler;

        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
    }

    void Start()
    {
        // Detection range is the sprite's world width plus 0.32, so a sprite 1.6 wide gives 1.92.
        // It is read once in Start, so later scale changes are not picked up.
        _distance = (GetComponent(typeof(SpriteRenderer)) as SpriteRenderer).bounds.size.x
            + 0.32f;
        transform.rotation = Quaternion.AngleAxis(Random.Range(0, 360), Vector3.forward);
        _actualSpeed = speed;
    }

    void Update()
    {
        if (GameManager.State == GameManager.States.Playing)
        {
            // Keeps speed's sign matching inverse, negative when inverse is set. A flip also
            // copies speed into _actualSpeed, which restarts a radar that had stopped.
            if (inverse && speed > 0f || !inverse && speed < 0f)
            {
                speed = speed * (-1f);
                _actualSpeed = speed;
            }

            // After a sighting _actualSpeed is 0, so this block, PlayerSpotted updates included,
            // is skipped from then on and the radar stays aimed where it was.
            if (_actualSpeed != 0f)
            {
                float angle = Utils.Modulo(_actualSpeed * Time.deltaTime, 360);
                transform.Rotate(new Vector3(0f, 0f, angle));

                // No check happens when the player's level is more than one above the enemy's
                // shadow level, for example level 3 against shadow level 1.
                if (Singleton<CrossingSouls.Player.PlayerManager>.Instance.ActiveCharacter.Parent
                .PlayerWorldPosition.CurrentLevel > _enemyManager.EnemyController
                .ObjectWorldPosition.ShadowLevel + 1)
                {
                    return;
                }

                _playerDirection = Singleton<CrossingSouls.Player.PlayerManager>.Instance.ActiveCharacter.Parent
                .PlayerWorldPosition.CurrentPosition - _enemyManager.ObjectWorldPosition.CurrentPosition;

                if (_playerDirection.magnitude <= _distance)
                {
                    _radarDirection = transform.rotation * Vector2.right;
                    float cone = Vector2.Angle(_radarDirection, _playerDirection);

                    if (cone <= spriteAngles * transform.localScale.y * 0.5f)
                    {
                        Vector2 raycastDest = _enemyManager.EnemyController.ObjectWorldPosition.CurrentPosition
                            + _playerDirection;

                        if (Tk2dPhysics.SignOfView(_tileManager,
                        _enemyManager.EnemyController.ObjectWorldPosition.CurrentPosition,
                        raycastDest,
                        _enemyManager.EnemyController.ObjectWorldPosition.ShadowLevel,
                        unityLayerMask,
                        tk2dLayer))
                        {
                            _enemyManager.AI.blackboard.SetValue(blackboardVariable, true);
                            _actualSpeed = 0f;
                            float angleToTarget = Mathf.Atan2
                            (_playerDirection.y, _playerDirection.x) * Mathf.Rad2Deg;
                            transform.rotation = Quaternion.AngleAxis(angleToTarget, Vector3.forward);
                        }
                    }
                    else
                    {
                        // Only leaving the cone clears the value; being out of range or out of
                        // sight leaves it as it was.
                        _enemyManager.AI.blackboard.SetValue(blackboardVariable, false);
                    }
                }
            }
        }
    }

    protected virtual void OnDisable()
    {
        _enemyManager.OnEnemyKilled -= OnEnemyKilledHandler;
    }

    void OnEnemyKilledHandler(CrossingSouls.Entity.Enemies.EnemyManager enemyManager)
    {
        gameObject.SetActive(false);
    }
}
