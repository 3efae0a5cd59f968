/*
 * Each time the cutscene finishes, clears the Cutscene's private hasBeenInitialized field through
 * reflection on the event's sender.
 */
using CinemaDirector;
using System.Reflection;
using UnityEngine;

[RequireComponent(typeof(Cutscene))]
public class CutsceneResetInitalizedOnFinish : MonoBehaviour
{
    private Cutscene _cutscene;
    public Cutscene Cutscene
    {
        // Fetched lazily, since OnEnable can run before anything else assigns the field.
        get 
        {
            if (_cutscene == null)
                _cutscene = this.GetComponent(typeof(Cutscene)) as Cutscene;

            return _cutscene; 
        }
    }

    void OnEnable()
    {
        Cutscene.CutsceneFinished -= CutsceneFinished;
        Cutscene.CutsceneFinished += CutsceneFinished;
    }

    void CutsceneFinished(object sender, CutsceneEventArgs e)
    {
        // GetField returns null if no private instance field has that exact name, and SetValue
        // would then throw.
        FieldInfo field = typeof(Cutscene).GetField("hasBeenInitialized",
            BindingFlags.NonPublic |
            BindingFlags.Instance);

        field.SetValue(sender, (bool)false);
    }

    void OnDisable()
    {
        Cutscene.CutsceneFinished -= CutsceneFinished;
    }
}
