// Stand-in for the engine (UnityEngine): Graphics and GL, drawing textures into the active RenderTexture.
namespace UnityEngine
{
    public static class Graphics
    {
        public static void SetRenderTarget(RenderTexture rt) { RenderTexture.active = rt; }

        // The rectangle is in the coordinates of GL.LoadPixelMatrix (else pixels, top-left origin); the texture is drawn upright.
        public static void DrawTexture(Rect screenRect, Texture texture)
        {
            RenderTexture target = RenderTexture.active;
            Texture2D tex = texture as Texture2D;
            if (target == null || tex == null) return;
            Vector2 a = GL.ToPixels(target, new Vector2(screenRect.xMin, screenRect.yMin));
            Vector2 b = GL.ToPixels(target, new Vector2(screenRect.xMax, screenRect.yMax));
            target.Draw(Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y)), tex);
        }
    }

    public static class GL
    {
        private static bool s_PixelMatrix;
        private static float s_Left, s_Right, s_Bottom, s_Top;

        static GL() { Engine.Resetting += () => s_PixelMatrix = false; }

        // (left, right, bottom, top) become the target's left, right, bottom and top edges.
        public static void LoadPixelMatrix(float left, float right, float bottom, float top)
        {
            s_PixelMatrix = true;
            s_Left = left; s_Right = right; s_Bottom = bottom; s_Top = top;
        }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f)
        {
            if (!clearColor) return;
            if (RenderTexture.active != null) RenderTexture.active.Fill(backgroundColor);
            else Screen.Clear(backgroundColor);
        }

        // To target pixels, y up from the bottom row.
        internal static Vector2 ToPixels(RenderTexture target, Vector2 p)
        {
            if (!s_PixelMatrix) return new Vector2(p.x, target.height - p.y);
            float x = s_Right != s_Left ? (p.x - s_Left) / (s_Right - s_Left) : 0f;
            float y = s_Top != s_Bottom ? (p.y - s_Bottom) / (s_Top - s_Bottom) : 0f;
            return new Vector2(x * target.width, y * target.height);
        }
    }
}
