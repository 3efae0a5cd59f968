/*
 * Shows one on-screen button prompt built from hand, button and sparks images, with an Animator
 * whose DeviceType value and Push trigger are set by callers.
 */
using CrossingSouls.UI;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Animator))]
public class Hand : MonoBehaviour
{
    public Image hand;
    public Image button;
    public Image sparks;

    private Animator _anim;

    private void Awake()
    {
        _anim = GetComponent<Animator>();
    }

    public void TurnOff()
    {
        hand.enabled = false;
        sparks.enabled = false;
        button.enabled = true;
        // An off prompt keeps the button visible at half opacity, with the hand and sparks hidden.
        button.color = new Color(1, 1, 1, 0.5f);
    }

    public void TurnOn()
    {
        hand.enabled = true;
        sparks.enabled = false;
        button.enabled = true;
        button.color = new Color(1, 1, 1, 1);
    }

    public void SetDevice(int value)
    {
        _anim.SetFloat("DeviceType", value);
    }

    public void PushDown()
    {
        _anim.SetTrigger("Push");
    }
}
