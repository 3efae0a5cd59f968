/*
 * Stores the pressed and selected clips and a play flag. Select and submit do nothing, and
 * deselect only sets play back to true.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonSound : MonoBehaviour, ISelectHandler, IDeselectHandler, ISubmitHandler
{
    public AudioClip pressed;
    public AudioClip selected;

    public bool play = true;

    void ISelectHandler.OnSelect(BaseEventData eventData) { }

    public void OnDeselect(BaseEventData eventData)
    {
        play = true;
    }

    void ISubmitHandler.OnSubmit(BaseEventData eventData) { }
}
