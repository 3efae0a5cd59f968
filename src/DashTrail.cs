/*
 * Spawns a fading ghost copy of the parent's sprite every spawnInterval while enabled. Update ages
 * each ghost, scales its alpha down linearly and destroys it at ghostLifetime. The _ghosts and
 * _ghostAges lists are kept in step by index.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ghost trail of a dash: while enabled, leaves behind fading copies of the parent's sprite
/// (placed on "Sprite/DashTrail", so the parent holds the character's SpriteRenderer).
/// </summary>
public class DashTrail : MonoBehaviour {
    public float spawnInterval = 0.04f;
    public float ghostLifetime = 0.25f;
    public Color ghostColor = new Color(1f, 1f, 1f, 0.5f);

    private SpriteRenderer _source;
    private bool _enabled;
    private float _spawnTimer;
    private readonly List<SpriteRenderer> _ghosts = new List<SpriteRenderer>();
    private readonly List<float> _ghostAges = new List<float>();

    public void SetEnabled(bool value) {
        if (value && !_enabled) {
            // Starting the timer at spawnInterval spawns the first ghost on the next Update rather
            // than one interval later; re-enabling while already on keeps the timer.
            _spawnTimer = spawnInterval;
        }
        _enabled = value;
    }

    private void Awake() {
        if (transform.parent != null) {
            _source = transform.parent.GetComponent<SpriteRenderer>();
        }
    }

    private void Update() {
        if (_enabled && _source != null) {
            _spawnTimer += Time.deltaTime;
            if (_spawnTimer >= spawnInterval) {
                _spawnTimer = 0f;
                SpawnGhost();
            }
        }
        // Walks backwards so RemoveAt does not shift entries not yet visited; both lists are
        // removed at the same index.
        for (int i = _ghosts.Count - 1; i >= 0; i--) {
            _ghostAges[i] += Time.deltaTime;
            if (_ghostAges[i] >= ghostLifetime) {
                Destroy(_ghosts[i].gameObject);
                _ghosts.RemoveAt(i);
                _ghostAges.RemoveAt(i);
            } else {
                Color color = ghostColor;
                // With the default alpha 0.5 and lifetime 0.25, a ghost aged 0.1 gets 0.5 × (1 −
                // 0.4) = 0.3.
                color.a *= 1f - _ghostAges[i] / ghostLifetime;
                _ghosts[i].color = color;
            }
        }
    }

    private void SpawnGhost() {
        GameObject ghost = new GameObject("DashGhost");
        ghost.transform.position = _source.transform.position;
        // The ghost has no parent, so it takes the source's world scale.
        ghost.transform.localScale = _source.transform.lossyScale;
        SpriteRenderer renderer = ghost.AddComponent<SpriteRenderer>();
        renderer.sprite = _source.sprite;
        renderer.flipX = _source.flipX;
        renderer.sortingLayerName = _source.sortingLayerName;
        // One below the source, so the ghost draws behind the character.
        renderer.sortingOrder = _source.sortingOrder - 1;
        renderer.color = ghostColor;
        _ghosts.Add(renderer);
        _ghostAges.Add(0f);
    }

    private void OnDisable() {
        _enabled = false;
        for (int i = 0; i < _ghosts.Count; i++) {
            if (_ghosts[i] != null) {
                Destroy(_ghosts[i].gameObject);
            }
        }
        _ghosts.Clear();
        _ghostAges.Clear();
    }
}
