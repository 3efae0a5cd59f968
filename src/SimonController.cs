/*
 * Runs a Simon-style memory puzzle with pressure pads. StartSequence builds a random colour queue,
 * tells the pads through isSequenceActive that playback is running, and lights them one colour at
 * a time through turnOnPressure. EndSequence then unlocks the pads and starts accepting input.
 * Each press arrives through SimonPressure.pressureIsActive and is checked against the front of
 * the queue. A full correct run sends "ChangePhase" to the parent state machine, and a wrong
 * colour sends "Simon Fail".
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CrossingSouls;
using System;
using NodeCanvas.StateMachines;

public class SimonController : MonoBehaviour {

    public bool debug;
    public delegate void TurnOnPressure(KeyValuePair<SimonColor, float> colorTime);
    public static event TurnOnPressure turnOnPressure;

    public SimonSquence sequences;
    Queue<SimonColor> currentSequence;
    //Time between colors
    float waitBetweenColors;
    int lastColor;

    public delegate void IsSequenceActive(bool active);
    bool _checkSimon = true;
    bool _activeSimon;
    public static event IsSequenceActive isSequenceActive;
    FSMOwner _fsm;

    // Use this for initialization
    void Awake() {
        _fsm = transform.GetComponentInParent(typeof(FSMOwner)) as FSMOwner;
    }       

    void OnEnable()
    {
        SimonPressure.pressureIsActive -= PressureIsActive;
        SimonPressure.pressureIsActive += PressureIsActive;
    }

    void OnDisable()
    {
        SimonPressure.pressureIsActive -= PressureIsActive;        
    }
	
	// Update is called once per frame
	void Update () {
	    if(debug)
        {
            // Setting debug in the inspector starts one sequence and clears the flag so it fires
            // only once.
            StartCoroutine(StartSequence(sequences));
            debug = false;
        }
	}

    public IEnumerator StartSequence(SimonSquence sequence)
    {
        // Presses are ignored while the sequence plays; EndSequence turns input back on.
        _activeSimon = false;
        currentSequence = GenerateSequence(sequence.steps, sequence.timeBetweenColors);
        // Playback uses a copy, so currentSequence stays whole for checking the player's presses.
        var colorSequence = new Queue<SimonColor>(currentSequence);
        isSequenceActive(true);
        yield return new WaitForSeconds(1.5f);
        while (colorSequence.Count > 0){
            // Each colour carries a one-second light time, which the matching pad waits before
            // switching off.
            KeyValuePair<SimonColor, float> colorTime = new KeyValuePair<SimonColor, float>(colorSequence.Dequeue(), 1);
            // With no pads subscribed, the colours are dequeued without any wait.
            if (turnOnPressure != null)
            {
                yield return new WaitForSeconds(waitBetweenColors);
                turnOnPressure(colorTime);
            }
        }
        yield return new WaitForSeconds(1.5f);
        EndSequence();
    }

    public void EndSequence()
    {
        if (isSequenceActive != null)
            isSequenceActive(false);
        _activeSimon = true;
    }

    Queue<SimonColor> GenerateSequence(int steps, float timeBetweenColors)
    {        
        Queue<SimonColor> queue = new Queue<SimonColor>();
        // Stores the interval that StartSequence waits before each colour.
        waitBetweenColors = timeBetweenColors;
        while (queue.Count < steps)
        {
            int color = UnityEngine.Random.Range(0, 4);
            // Rerolls until the colour differs from the previous one, including the last colour of
            // the previous sequence; e.g. after 2 the next is 0, 1 or 3.
            while (lastColor == color) { color = UnityEngine.Random.Range(0, 4); }
            queue.Enqueue((SimonColor)color);            
            Debug.Log((SimonColor)color);
            lastColor = color;
        }
        return queue;
    }

    void PressureIsActive(SimonColor color)
    {
        if (_activeSimon)
        {
            // Each press consumes one entry; a match sets _checkSimon true and a mismatch sets it
            // false, so the flag reflects the latest press.
            if(currentSequence.Count > 0)
            if (currentSequence.Dequeue() != color)
            {
                _checkSimon = false;
            }else
                _checkSimon = true;

            // Success needs an empty queue and a correct last press; a wrong press fails at once,
            // so reaching here means every press matched.
            if (currentSequence.Count == 0 && _checkSimon)
            {
                Debug.Log("Sucess");
                //Disable Sequence
                isSequenceActive(true);                
                StartCoroutine(new WaitForSecondsWithAction(0.5f, () =>
                {
                    _fsm.SendEvent("ChangePhase");
                    // Input stays off after the event, so StartSequence has to run again before
                    // more presses count.
                    _activeSimon = false;
                }));
            }
            else if (!_checkSimon)
            {
                Debug.Log("Fail");
                isSequenceActive(true);                
                StartCoroutine(new WaitForSecondsWithAction(0.5f, () =>
                {
                    _fsm.SendEvent("Simon Fail");
                    _activeSimon = false;
                }));
            }
        }
    }      

    void DisablePressures()
    {
        isSequenceActive(false);
    }
}
