using System;

/// <summary>
/// The four colours of the colour-memory puzzle (SimonController picks them with Random.Range(0, 4)).
/// </summary>
public enum SimonColor
{
    Red,
    Green,
    Blue,
    Yellow
}

/// <summary>
/// One round of the colour-memory puzzle: how many colours, and the wait between them.
/// </summary>
[Serializable]
public class SimonSquence
{
    public int steps;
    public float timeBetweenColors;
}
