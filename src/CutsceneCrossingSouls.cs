/*
 * Turns lists of scene objects on or off when the cutscene on the same object starts and finishes.
 * The finish lists run from the cutscene's CutsceneFinished event, which this component subscribes
 * to while enabled. OnCutsceneStart is called by whatever starts the cutscene, as
 * CutsceneTrigger2D does.
 */
using UnityEngine;
using CinemaDirector;
using CrossingSouls;

using CrossingSouls.Player;

[RequireComponent(typeof(Cutscene))]
public class CutsceneCrossingSouls : MonoBehaviour
{
    [Tooltip("Al iniciar la cutscene se activaran cualquier Transform que este en el array (actores, triggers, cutscenes...)")]
    [SerializeField]
    private Transform[] enableOnStart;
    [SerializeField][Tooltip("Al iniciar la cutscena se desactivara cualquier Transform que este en el array (actores, triggers, cutscenes...)")]
    private Transform[] disableOnStart;
    [Tooltip("Al finalizar la cutscene se activaran cualquier Transform que este en el array (actores, triggers, cutscenes...)")]
    [SerializeField]
    private Transform[] enableOnFinish;
    [Tooltip("Al finalizar la cutscena se desactivara cualquier Transform que este en el array (actores, triggers, cutscenes...)")]
    [SerializeField]
    private Transform[] disableOnFinish;

    private Cutscene _cutscene;
    public Cutscene Cutscene
    {
        get { return _cutscene; }
        set { _cutscene = value; }
    }

    /// <summary>
    /// Awake caches the Cutscene before OnEnable uses it to subscribe, and RequireComponent ensures
    /// one is present.
    /// </summary>
    void Awake()
    {
        Cutscene = this.GetComponent(typeof(Cutscene)) as Cutscene;
    }

    void OnEnable()
    {
        Cutscene.CutsceneFinished -= OnCutsceneFinished;
        Cutscene.CutsceneFinished += OnCutsceneFinished;
    }
    void OnDisable()
    {
        Cutscene.CutsceneFinished -= OnCutsceneFinished;
    }

    void OnCutsceneFinished(System.Object sender, CutsceneEventArgs e)
    {
        // On finish, disabling runs before enabling, so an object listed in both finish lists ends
        // up active.
        if( disableOnFinish != null && disableOnFinish.Length > 0 )
        {
            foreach (Transform t in disableOnFinish)
            {
                t.gameObject.SetActive(false);
            }
        }

        if (enableOnFinish != null && enableOnFinish.Length > 0)
        {
            foreach (Transform t in enableOnFinish)
            {
                t.gameObject.SetActive(true);
            }
        }
    }

    public void OnCutsceneStart()
    {
        // On start the order is reversed, enabling first and then disabling, so an object in both
        // start lists ends up inactive.
        if(enableOnStart != null && enableOnStart.Length > 0)
        {
            foreach (Transform t in enableOnStart)
            {
                t.gameObject.SetActive(true);
            }
        }

        if(disableOnStart != null && disableOnStart.Length > 0)
        {
            foreach (Transform t in disableOnStart)
            {
                t.gameObject.SetActive(false);
            }
        }
    }
}
