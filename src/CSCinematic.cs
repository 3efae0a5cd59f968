/*
 * Adds a ProCamera2D cinematic with a single target at Awake and hands it the inspector's events.
 * It ties the cinematic to the game state: starting switches to InGameCutscene and resets the
 * active character's controller, and finishing switches back to Playing. Play starts the cinematic
 * at once when the state check is ignored or the game is already Playing, and otherwise defers the
 * start.
 */
using UnityEngine;
using UnityEngine.Events;
using Com.LuisPedroFonseca.ProCamera2D;
using CrossingSouls.Player;

public class CSCinematic : MonoBehaviour {
    public Com.LuisPedroFonseca.ProCamera2D.CinematicTarget target;
    public UnityEvent OnCinematicStarted;
    public CinematicEvent OnCinematicTargetReached;
    public UnityEvent OnCinematicFinished;
    public bool ignoreGameManagerState;

    private ProCamera2DCinematics _cinematic;

    private void Awake() {
        _cinematic = (Com.LuisPedroFonseca.ProCamera2D.ProCamera2DCinematics)gameObject.AddComponent(typeof(ProCamera2DCinematics));
        
        _cinematic.UseLetterbox = false;
        _cinematic.CinematicTargets.Add(target);
        _cinematic.OnCinematicStarted = OnCinematicStarted;
        _cinematic.OnCinematicTargetReached = OnCinematicTargetReached;
        _cinematic.OnCinematicFinished = OnCinematicFinished;

        // These listeners are added to the same event objects assigned from the inspector, so the
        // inspector's handlers and the state changes both run.
        _cinematic.OnCinematicStarted.AddListener(()=>GameManager.ChangeState(GameManager.States.InGameCutscene));
        _cinematic.OnCinematicStarted.AddListener(()=>PlayerManager.Instance.ActiveCharacter.CharacterController.ResetControllerStatus());
        _cinematic.OnCinematicFinished.AddListener(()=>GameManager.ChangeState(GameManager.States.Playing));
    }

    public void Play() {
        if (ignoreGameManagerState) {
            _cinematic.Play();
        }
        else
        {
            if (GameManager.State == GameManager.States.Playing)
                _cinematic.Play();
            else
                StartCoroutine(new WaitUntilWithAction(() => GameManager.State == GameManager.States.Playing, () => _cinematic.Play()));
        }
    }

    public void Pause() {
        _cinematic.Pause();
    }

    public void Unpause() {
        _cinematic.Unpause();
    }

    public void Stop() {
        _cinematic.Stop();
    }
}
