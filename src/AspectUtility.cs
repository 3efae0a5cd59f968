using System;
using UnityEngine;

/// <summary>
/// The screen measures the UI scales by: the pixel height of the screen, and an event raised when the ratio of
/// the safe area changes (UIScaler listens to it and scales its canvas again).
/// </summary>
public static class AspectUtility
{
    public static event Action SafeAreaRatioChangedEvent;

    public static float screenHeight
    {
        get { return Screen.height; }
    }
}
