/*
 * A pressure pad of one colour for the Simon puzzle. A press counts when the player's interactive
 * area enters while the pad is released and CanActive passes; the pad then shows ON and reports
 * its colour through pressureIsActive half a second later. It is released when every pressing
 * collider has left or when the player is in the air. From SimonController, turnOnPressure lights
 * the pad during playback when the colour matches, and isSequenceActive blinks it and sets whether
 * it is locked.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CrossingSouls.Player;
using CrossingSouls;

public class SimonPressure : MonoBehaviour {

    public delegate void PressureIsActive(SimonColor color);
    public static event PressureIsActive pressureIsActive;

    public SimonColor color;

    GameObject _interactiveArea;
    List<Collider2D> _lastEnters = new List<Collider2D>();
    Animator _animator;
    /// <summary>
    /// True means pressed or locked, and new presses register only while it is false; it starts
    /// true, so presses are ignored until isSequenceActive sets it false.
    /// </summary>
    bool _isActive = true;
    ObjectWorldPosition _objectWorldPosition;

    void Awake()
    {
        _animator = GetComponent(typeof(Animator)) as Animator;
        _objectWorldPosition = GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
        _interactiveArea = transform.FindChild("InteractiveArea").gameObject;
    }

	// Update is called once per frame
	void Update () {
        // Jumping releases the pad even though the player's collider has not left the trigger.
        if(_lastEnters.Count > 0 && _isActive && PlayerManager.Instance.ActiveCharacter.CharacterController.State == CrossingSouls.Player.CSCharacterController.States.InAir){
            _lastEnters.Clear();
            _animator.SetBool("ON", false);
            _isActive = false;
        }
	}

    void OnEnable()
    {
        SimonController.turnOnPressure -= turnOnPressure;
        SimonController.turnOnPressure += turnOnPressure;

        SimonController.isSequenceActive -= isSequenceActive;
        SimonController.isSequenceActive += isSequenceActive;            
    }

    void OnDisable()
    {
        SimonController.turnOnPressure -= turnOnPressure;
        SimonController.isSequenceActive -= isSequenceActive;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // The list check stops one collider from pressing twice before it exits.
        if (!_isActive && CanActive(other) && !_lastEnters.Contains(other))
        {
            _lastEnters.Add(other);
            _animator.SetBool("ON", true);
            _isActive = true;
            StartCoroutine(new WaitForSecondsWithAction(0.5f, () =>
            {
                pressureIsActive(color);
            }));
        }
    }

    void OnTriggerStay2D(Collider2D other)
    {
        // Lets a player already standing on the pad press it as soon as it is unlocked, without
        // leaving and coming back.
        if (!_isActive)
        {
            OnTriggerEnter2D(other);
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (_isActive && _lastEnters.Contains(other))
        {
            _lastEnters.Remove(other);
            if (_lastEnters.Count == 0)
            {
                _animator.SetBool("ON", false);
                _isActive = false;
            }
        }
    }

    /// <summary>
    /// All conditions must hold: the game is playing, the collider is the player's interactive area
    /// on the same level, the character is grounded or resting and from the Duat, and the
    /// collider's parent is the active character's parent object.
    /// </summary>
    bool CanActive(Collider2D other)
    {
        var player = PlayerManager.Instance.ActiveCharacter.Parent;
        bool canActive = true;
        canActive &= GameManager.State == GameManager.States.Playing;
        canActive &= other.CompareTagAndLayer("Player", "InteractiveArea");
        canActive &= PlayerManager.Instance.ActiveCharacter.Parent.PlayerWorldPosition.CurrentLevel == _objectWorldPosition.CurrentLevel;
        canActive &= PlayerManager.Instance.ActiveCharacter.CharacterController.State == CrossingSouls.Player.CSCharacterController.States.Grounded || PlayerManager.Instance.ActiveCharacter.CharacterController.State == CrossingSouls.Player.CSCharacterController.States.Resting;
        canActive &= PlayerManager.IsActiveCharacterFromDuat();
        canActive &= other.transform.parent == player.transform;
        return canActive;
    }

    void isSequenceActive(bool active)
    {
        StartCoroutine(isSequenceActiveCO(active));
    }

    /// <summary>
    /// Hides the interactive area so nothing can press during the blink, applies the lock state
    /// after 0.5 s, blinks twice at 0.3 s steps, and restores the area 0.5 s later, about 2.2 s in
    /// all.
    /// </summary>
    IEnumerator isSequenceActiveCO(bool active)
    {
        _interactiveArea.SetActive(false);
        _animator.SetBool("ON", false);
        yield return new WaitForSeconds(0.5f);
        _isActive = active;
        _lastEnters.Clear();
        for (int i = 0; i < 2; i++)
        {
            _animator.SetBool("ON", true);
            yield return new WaitForSeconds(0.3f);
            _animator.SetBool("ON", false);
            yield return new WaitForSeconds(0.3f);
        }        
        StartCoroutine(new WaitForSecondsWithAction(0.5f, () =>
        {
            _interactiveArea.SetActive(true);
        }));
    }

    void turnOnPressure(KeyValuePair<SimonColor, float> colorTime)
    {
        StartCoroutine(turnOnPressureCO(colorTime));
    }

    IEnumerator turnOnPressureCO(KeyValuePair<SimonColor,float> colorTime)
    {                
        // Every pad receives every colour, but only the matching pad lights, for the time given in
        // the pair's value.
        if (color == colorTime.Key)
        {
            _animator.SetBool("ON", true);
            yield return new WaitForSeconds(colorTime.Value);
            _animator.SetBool("ON", false);
            yield return new WaitForSeconds(0.5f);
        }
    }
}
