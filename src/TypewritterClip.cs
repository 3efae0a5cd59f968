using System;
using UnityEngine;

/// <summary>
/// The typewriter blip of the dialogue windows for each speaker (CSUIDialogue picks one by speaker name);
/// Default for everyone else, and for a speaker whose clip is not set.
/// </summary>
[Serializable]
public class TypewritterClip
{
    public AudioClip Chris;
    public AudioClip Matt;
    public AudioClip Charlie;
    public AudioClip BigJoe;
    public AudioClip Kevin;
    public AudioClip Default;
}
