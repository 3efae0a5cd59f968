// Stand-in for Pixel Art Rotation (PixelArtRotation): PixelRotation, which keeps the sprite's rotation angle.
using UnityEngine;

namespace PixelArtRotation
{
    public class PixelRotation : MonoBehaviour
    {
        public float Angle;
    }
}
