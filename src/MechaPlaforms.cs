/*
 * Runs one 3x3 mecha floor piece. On Awake it writes metal floor at level 1 and wall one row lower
 * at level 0. Appear switches it between present and destroyed, and a destroy first plays a long
 * flash sequence. The tile change waits until AnimationFinished is called. While the piece stands
 * and fire is active, a grounded active player inside its trigger switches on the fire-floor
 * child.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CrossingSouls.TileDev;
using CrossingSouls.Player;

public class MechaPlaforms : MonoBehaviour
{
    /// <summary>
    /// Gives the same value as Platform._leftCorner does for a _3x3 size.
    /// </summary>
    private Vector2 _leftCorner { get { return (Vector2)transform.position - Vector2.one * 0.64f + Vector2.one * 0.32f; } }

    public bool Destroyed;

    private Animator _animator;
    private Material _material;
    private GameObject _fireFloor;
    private TileManager _tileManager;
    /// <summary>
    /// Cleared by Appear and set by AnimationFinished; UpdateTilesCO waits on it.
    /// </summary>
    private bool _animationFinished;
    public bool ActiveFire = true;

    private enum FloorTileType : int
    {
        Metal = 52,
        Wall = 51,
        Gap = -1,
        Lava = 37,
    }


    private void Awake()
    {
        _tileManager = FindObjectOfType(typeof(TileManager)) as TileManager;
        _animator = GetComponent(typeof(Animator)) as Animator;
        _fireFloor = transform.FindChild("MechaFireFloor3x3").gameObject;
        _material = ((transform.Find("Sprite").GetComponent(typeof(SpriteRenderer))) as SpriteRenderer).material;
        UpdateTiles(FloorTileType.Metal, FloorTileType.Wall);
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        if (CanActive(other))
        {
            _fireFloor.SetActive(true);
        }
    }

    public void AnimationFinished()
    {
        _animationFinished = true;
    }
    public void Appear(float floorTime, bool appear)
    {
        // Reset before the coroutine starts, so the tile update waits for the next finish signal
        // rather than an earlier one.
        _animationFinished = false;
        StartCoroutine(AppearFloorCO(floorTime, appear));
    }
    private IEnumerator AppearFloorCO(float appearTime, bool appear)
    {
        // Set at once, so CanActive and the controller's nearest-tile search see the new state
        // before the tiles change.
        Destroyed = !appear;
        StartCoroutine(UpdateTilesCO());
        // With appearTime 1, the destroy bool is set at 1.0 second after the fourth flash, and the
        // last of ten flashes lands at 2.3 seconds.
        if (!appear)
        {
            yield return new WaitForSeconds(appearTime * 0.25f);
            Utils.Flash(_material, this);
            yield return new WaitForSeconds(appearTime * 0.25f);
            Utils.Flash(_material, this);
            yield return new WaitForSeconds(appearTime * 0.25f);
            Utils.Flash(_material, this);
            yield return new WaitForSeconds(appearTime * 0.25f);
            Utils.Flash(_material, this);
            _animator.SetBool("Destroy", !appear);
            yield return new WaitForSeconds(appearTime * 0.25f);
            Utils.Flash(_material, this);
            yield return new WaitForSeconds(appearTime * 0.25f);
            Utils.Flash(_material, this);
            yield return new WaitForSeconds(appearTime * 0.25f);
            Utils.Flash(_material, this);
            yield return new WaitForSeconds(appearTime * 0.25f);
            Utils.Flash(_material, this);
            yield return new WaitForSeconds(appearTime * 0.15f);
            Utils.Flash(_material, this);
            yield return new WaitForSeconds(appearTime * 0.15f);
            Utils.Flash(_material, this);
        }
        else
        {
            _animator.SetBool("Destroy", !appear);
        }
    }
    /// <summary>
    /// Checks the flag once per frame, and reads Destroyed only when it resumes, so the latest
    /// Appear decides which tiles are written.
    /// </summary>
    private IEnumerator UpdateTilesCO()
    {
        while (!_animationFinished)
        {
            yield return null;
        }

        if (!Destroyed)
        {
            UpdateTiles(FloorTileType.Metal, FloorTileType.Wall);
        }
        else
        {
            // A destroyed piece becomes a gap at level 1 over lava at level 0, and its fire floor
            // is switched off.
            UpdateTiles(FloorTileType.Gap, FloorTileType.Lava);
            _fireFloor.SetActive(false);
        }
    }
    private void UpdateTiles(FloorTileType floorID, FloorTileType WallID)
    {
        for (int i = 0; i < 3; i++)
            for (int j = 0; j < 3; j++)
            {
                Vector2 tile = _leftCorner + Vector2.right * 0.64f * i + Vector2.up * 0.64f * j;
                int x = Mathf.FloorToInt(tile.x / 0.64f);
                int y = Mathf.FloorToInt(tile.y / 0.64f);

                // The level 1 cell and the level 0 cell one row down are always written together,
                // the same one-level depth offset Platform computes.
                _tileManager.SetTile(x, y, 1, (int)floorID);
                _tileManager.SetTile(x, y - 1, 0, (int)WallID);
            }

        _tileManager.Build();
    }
    /// <summary>
    /// Every condition is evaluated without short-circuiting, so
    /// PlayerManager.Instance.ActiveCharacter is read even when the collider is not a player.
    /// </summary>
    private bool CanActive(Collider2D other)
    {
        RealmPlayer _activeCharacter = PlayerManager.Instance.ActiveCharacter.Parent;
        bool result = true;
        result &= GameManager.State == GameManager.States.Playing;
        result &= Utils.CompareTagAndLayer(other, "Player", "InteractiveArea");
        result &= other.transform.parent == _activeCharacter.transform;
        result &= PlayerManager.Instance.ActiveCharacter.CharacterController.State == CSCharacterController.States.Grounded;
        result &= ActiveFire;
        result &= !Destroyed;

        return result;
    }
}
