/*
 * On start, widens the object's x scale by scaleSpeed each frame until it reaches maxScale; with
 * the defaults, starting from 1 it takes 20 frames to pass 100.
 */
using UnityEngine;
using System.Collections;
using CrossingSouls;

public class ScaleOverTime : MonoBehaviour
{

    public float maxScale = 100;
    public float scaleSpeed = 5;

    void Start()
    {
        StartCoroutine(Scale());
    }
    // Update is called once per frame
    void Update()
    {

    }

    IEnumerator Scale()
    {
        while (transform.localScale.x < maxScale)
        {
            Vector3 newScaleLaser = transform.localScale;
            newScaleLaser.x += scaleSpeed;
            transform.localScale = newScaleLaser;

            yield return null;
        }
    }
}
