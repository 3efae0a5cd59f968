/*
 * Holds two inspector-assigned UnityEvents; its Update method does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;


public class NavPanel : MonoBehaviour {


    public UnityEvent Action1;
    public UnityEvent Action2;

	void Update () {
	
	}
}
