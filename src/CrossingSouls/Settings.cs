namespace CrossingSouls
{
    /// <summary>
    /// The user's settings, kept by SettingsController in Config.cfg (XmlSerializer: public parameterless
    /// constructor, public read/write properties). The defaults are those of a first run.
    /// </summary>
    public class Settings
    {
        public enum ScreenModeEnum { Fullscreen, Windowed }

        public ScreenModeEnum ScreenMode { get; set; }
        public int Brightness { get; set; }
        public int Contrast { get; set; }
        public int SfxVolume { get; set; }
        public int MusicVolume { get; set; }
        public int CutsceneVolume { get; set; }
        public string Language { get; set; }
        public bool Vibration { get; set; }
        public int DisplayIndex { get; set; }
        public string KeyboardLayout { get; set; }

        public Settings()
        {
            ScreenMode = ScreenModeEnum.Fullscreen;
            Brightness = 0;
            Contrast = 0;
            SfxVolume = 100;
            MusicVolume = 100;
            CutsceneVolume = 100;
            Language = "en";
            Vibration = true;
            DisplayIndex = 0;
            KeyboardLayout = "QWERTY";
        }
    }
}
