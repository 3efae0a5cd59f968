// Stand-in for the engine (UnityEngine): Screen (size and mode the host may set), Cursor and the screen's pixels.
namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static class Screen
    {
        private static int s_Width = 1920, s_Height = 1080;
        private static FullScreenMode s_Mode = FullScreenMode.FullScreenWindow;
        private static Color32 s_Clear = new Color32(0, 0, 0, 255);   // what the last camera render left on the screen

        static Screen() { Engine.Resetting += Reset; }

        private static void Reset()
        {
            s_Width = 1920; s_Height = 1080;
            s_Mode = FullScreenMode.FullScreenWindow;
            s_Clear = new Color32(0, 0, 0, 255);
        }

        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }
        /// <summary>
        /// A fixed 96 in this stub; Unity reports the real display's DPI and gives 0 when it cannot
        /// tell.
        /// </summary>
        public static float dpi { get { return 96f; } }

        public static bool fullScreen
        {
            get { return s_Mode != FullScreenMode.Windowed; }
            set { s_Mode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        }

        public static FullScreenMode fullScreenMode { get { return s_Mode; } set { s_Mode = value; } }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            // The new size shows at once in this stub, whereas Unity switches resolution only
            // after the current frame ends.
            s_Width = width;
            s_Height = height;
            s_Mode = fullscreenMode;
        }

        // The screen holds one colour: the background of the last camera that rendered to it.
        internal static void Clear(Color c) { s_Clear = c; }

        internal static Color32 ReadPixel(int x, int y)
        {
            return x >= 0 && y >= 0 && x < s_Width && y < s_Height ? s_Clear : new Color32(0, 0, 0, 0);
        }
    }

    public static class Cursor
    {
        static Cursor() { Engine.Resetting += () => { visible = true; lockState = CursorLockMode.None; }; }

        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }
}
