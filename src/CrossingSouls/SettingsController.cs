/*
 * Loads, applies and saves player settings in an XML file named Config.cfg under
 * Application.persistentDataPath. The constructor reads that file if it exists, or writes defaults
 * if not. It then applies language, brightness, contrast and screen mode, raises OnLanguageChange,
 * and leaves volumes to a coroutine that runs a frame later. Each property setter updates the
 * in-memory Settings, applies the change and rewrites the whole file. Most setters skip all of
 * this when the value is unchanged, but DisplayIndex and KeyboardLayout save on every set.
 */
using UnityEngine;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using System.Text;
using System.Collections;
using Colorful;
using CrossingSouls.Audio;

using Screen = UnityEngine.Screen;

using InControl;

namespace CrossingSouls
{ 
	public class SettingsController
	{ 
        public delegate void OnLanguageChangeDelegate(string newLanguage);
        /// <summary>
        /// Static, so listeners can subscribe before a controller exists; raised by the constructor
        /// and the Language setter.
        /// </summary>
        public static event OnLanguageChangeDelegate OnLanguageChange;

        public delegate void OnKeyboardLayoutChangedDelegate(string newLayout);
        /// <summary>
        /// Typed with OnLanguageChangeDelegate; subscribers receive the new layout string.
        /// </summary>
        public static event OnLanguageChangeDelegate OnKeyboardLayoutChanged;

        const string CROSSINGSOULS_SETTINGS_KEY = "Config.cfg";

        /// <summary>
        /// The single in-memory copy of the settings that Save serializes.
        /// </summary>
        Settings _currentSetting;

        BrightnessContrastGamma brightnessContrastCamera;

        public SettingsController(BrightnessContrastGamma _brightnessContrastCamera)
        {

            brightnessContrastCamera = _brightnessContrastCamera;
            
            // Defaults are created first so the no-file branch below has something to write.
            _currentSetting = new Settings();
           
            if (File.Exists(ConfigURI))
            {
                // Any read or parse failure is rethrown wrapped by Deserialize, so a corrupt file
                // makes this constructor throw.
                _currentSetting = Deserialize(ConfigURI);
            }
            else
            {
                Save();
            }
            
            // Apply settings on init
            Localization.Language = _currentSetting.Language;
            brightnessContrastCamera.Brightness = _currentSetting.Brightness;
            brightnessContrastCamera.Contrast = _currentSetting.Contrast;
            // Keeps the current width and height and only toggles fullscreen according to
            // ScreenMode.
            Screen.SetResolution(Screen.width, Screen.height, _currentSetting.ScreenMode == Settings.ScreenModeEnum.Fullscreen);
            
            if(OnLanguageChange != null) OnLanguageChange(Language);

            // This class is not a MonoBehaviour, so its coroutines are started on
            // GameManager.Instance.
            GameManager.Instance.StartCoroutine(ApplyAudioSettings());

        }

        /// <summary>
        /// Returns false in every case.
        /// </summary>
        public static bool ShouldSwapAcceptAndCancelButtons()
        {
            return false;
        }

        #region getters&setters
        public Settings.ScreenModeEnum ScreenMode { 
          get { return _currentSetting.ScreenMode; }  
          set { 
            // Setters follow one pattern: compare, store, apply to the subsystem, then rewrite the
            // file.
            if(_currentSetting.ScreenMode != value) {
              _currentSetting.ScreenMode = value;
              UnityEngine.Screen.SetResolution(UnityEngine.Screen.width, UnityEngine.Screen.height, (value == Settings.ScreenModeEnum.Fullscreen)? true : false);
              Save();
            }
          } 
        }

        public int Brightness { 
          get { return _currentSetting.Brightness; }  
          set {
            if(_currentSetting.Brightness != value) {
              _currentSetting.Brightness = value;
              // Stored as an int and cast to float for the camera effect.
              brightnessContrastCamera.Brightness = (float)_currentSetting.Brightness;
              Save();
            }
          }
        }

        public int Contrast { 
          get { return _currentSetting.Contrast; }  
          set {
            if(_currentSetting.Contrast != value) {
              _currentSetting.Contrast = value;
              brightnessContrastCamera.Contrast = (float)_currentSetting.Contrast;
              Save();
            }
          }
        }

        public int SfxVolume { 
          get { return _currentSetting.SfxVolume; }  
          set {
            if(_currentSetting.SfxVolume != value) {
              _currentSetting.SfxVolume = value;
              Singleton<AudioManager>.Instance.ChangeSFXMasterVolume(_currentSetting.SfxVolume);
              Save();
            }
          }
        }

        public int MusicVolume { 
          get { return _currentSetting.MusicVolume; }  
          set { 
            if(_currentSetting.MusicVolume != value) {
              _currentSetting.MusicVolume = value;
              Singleton<AudioManager>.Instance.ChangeMusicMasterVolume(_currentSetting.MusicVolume);
              Save();
            }
          } 
        }

        public int CutsceneVolume { 
          get { return _currentSetting.CutsceneVolume; }  
          set { 
            if(_currentSetting.CutsceneVolume != value) {
              _currentSetting.CutsceneVolume = value;
              Singleton<AudioManager>.Instance.ChangeMoviesMasterVolume(_currentSetting.CutsceneVolume);
              Save();
            }
          } 
        }

        public string Language { 
          get { return _currentSetting.Language; }  
          set { 
            if(_currentSetting.Language != value) {
              _currentSetting.Language = value;
              // The dialogue Localization language is set before the event fires, so listeners
              // already see the new language.
              Localization.Language = value;
              if(OnLanguageChange != null) OnLanguageChange(value);
              Save();
            }
          } 
        }

        public bool Vibration { 
          get { return _currentSetting.Vibration; }  
          set {
            if(_currentSetting.Vibration != value) {
              _currentSetting.Vibration = value;
              Save();
            }
          }
        }

        public int DisplayIndex
        {
            get { return _currentSetting.DisplayIndex; }
            set
            {
                if (_currentSetting.DisplayIndex != value){

                    _currentSetting.DisplayIndex = value;
                    // Only a changed index moves the display, but Save below runs on every
                    // assignment.
                    GameManager.Instance.StartCoroutine(TargetDisplay(value));
                }
                Save();
            }
        }

        public string KeyboardLayout
        {
            get { return _currentSetting.KeyboardLayout; }
            set
            {
                // The event fires only on change, but the file is rewritten on every assignment.
                if (_currentSetting.KeyboardLayout != value) {

                    _currentSetting.KeyboardLayout = value;

                    if(OnKeyboardLayoutChanged != null)
                    {
                        OnKeyboardLayoutChanged(value);
                    }
                }
                Save();
            }
        }

        /// <summary>
        /// Stores the index in the "UnitySelectMonitor" PlayerPrefs key, switches to 800x600, and
        /// one frame later restores the width and height captured at the start. Fullscreen mode is
        /// kept in both calls.
        /// </summary>
        IEnumerator TargetDisplay(int targetDisplay)
        {
            int screenWidth = Screen.width;
            int screenHeight = Screen.height;

            PlayerPrefs.SetInt("UnitySelectMonitor", targetDisplay);
            Screen.SetResolution(800, 600, Screen.fullScreen);
            yield return null;
            Screen.SetResolution(screenWidth, screenHeight, Screen.fullScreen);
        }

        IEnumerator ApplyAudioSettings()
        {
            // Waits one frame before pushing the three stored volumes to the AudioManager.
            yield return null;

            Singleton<AudioManager>.Instance.ChangeMusicMasterVolume(_currentSetting.MusicVolume);
            Singleton<AudioManager>.Instance.ChangeSFXMasterVolume(_currentSetting.SfxVolume);
            Singleton<AudioManager>.Instance.ChangeMoviesMasterVolume(_currentSetting.CutsceneVolume);
        }

        #endregion
        #region private functions

        /// <summary>
        /// Recomputed on each access from persistentDataPath and the file name constant.
        /// </summary>
        private string ConfigURI { 
          get { return Path.Combine(Application.persistentDataPath, CROSSINGSOULS_SETTINGS_KEY);} 
        }

        /// <summary>
        /// Overwrites the whole file; any exception from WriteAllText reaches the setter's caller.
        /// </summary>
        private void Save() { 
          File.WriteAllText(ConfigURI, Serialize(_currentSetting)); 
        }

        /// <summary>
        /// Null input returns an empty string. Output is indented with one attribute per line, and
        /// any serializer error is rethrown wrapped, with the original as the inner exception.
        /// </summary>
        private string Serialize(Settings value) {
            if (value == null) {
              return string.Empty;
            }
            
            try {
              XmlSerializer xmlSerializer = new XmlSerializer(typeof(Settings));
              StringWriter textWriter = new StringWriter();

              XmlWriterSettings settings = new XmlWriterSettings
              {
                  Encoding = Encoding.UTF8,
                  Indent = true,
                  NewLineOnAttributes = true
              };

              using (XmlWriter xmlWriter = XmlWriter.Create(textWriter, settings)) {

                xmlSerializer.Serialize(xmlWriter, value);
                return textWriter.ToString();
              }

            }
            catch (System.Exception ex) {
              throw new System.Exception(@"Settings.Serialize Exception""", ex);
            }
        }

        /// <summary>
        /// Reads the file at uri through an XmlReader and casts the result to Settings. Any
        /// failure, including a missing or malformed file, is rethrown as an exception that wraps
        /// the original.
        /// </summary>
        private Settings Deserialize(string uri) {

            Settings value = null;
            
            try {

              using (var reader = new StreamReader(uri))
              using (var xmlReader = XmlReader.Create(reader)) {
              
              XmlSerializer serializer = new XmlSerializer(typeof(Settings));
              value = (Settings)serializer.Deserialize(xmlReader);
              
              reader.Close();

              return value;
              }
            }
            catch (System.Exception ex) {
              throw new System.Exception("Settings.Deserialize Exception", ex);
            }
      }
			#endregion
    }
}
