// Stand-in for Colorful (image effects): BrightnessContrastGamma, a camera effect that keeps its settings.
using UnityEngine;

namespace Colorful
{
    public class BrightnessContrastGamma : MonoBehaviour
    {
        [Range(-100f, 100f)] public float Brightness = 0f;
        [Range(-100f, 100f)] public float Contrast = 0f;
        [Range(0.1f, 9.9f)] public float Gamma = 1f;
    }
}
