/*
 * Moves the object each frame along direction at speed units per second, in its own local axes.
 */
using System.Collections; using System.Collections.Generic;
using UnityEngine;

public class MoveTransform : MonoBehaviour
{
    public Vector2 direction;
    public float speed;

    void Update()
    {
        transform.Translate(direction * speed * Time.deltaTime);
    }
}
