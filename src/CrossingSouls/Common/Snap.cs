/*
 * Inspector-only settings: a snap switch and a pixel size, defaulting to 16.
 */
using UnityEngine;

namespace CrossingSouls.Common
{
    public class Snap : MonoBehaviour
    {
        public bool snap = true;
        public int pixelSize = 16;
    }
}
