/*
 * Exercises main-menu widgets in the booted game through the engine harness, which runs 60 frames
 * per second, as the tests' own comments assume. Most tests build a GameObject inactive, add the
 * component, set its fields, then activate it, so Awake and OnEnable run with those fields in
 * place. Input comes from InControl devices, key presses or settings writes, and frames are
 * advanced with Engine.Frame. Each result is read back from visible state: sprite names, active
 * flags, text, the selected object or the game state. The tests share GameManager's static
 * controllers, EventSystem.current and the harness's Engine.Assets and Engine.SceneBuilders
 * tables.
 */
using System.Collections.Generic;
using CrossingSouls;
using CrossingSouls.Player;
using CrossingSouls.UI;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Menu
{
    /// <summary>Menu widgets on the booted main menu: device art, language dropdown, the panel pile, swappers.</summary>
    public class WidgetTests : EngineTest
    {
        /// <summary>
        /// Builds a 1x1 sprite with a centred pivot; only its name matters, because the assertions
        /// compare sprite.name to tell which piece of art a component picked.
        /// </summary>
        static Sprite Sprite(string name)
        {
            var s = UnityEngine.Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
            s.name = name;
            return s;
        }

        /// <summary>
        /// Adds a child with an Image and a Button under the panel; passing false to SetParent
        /// keeps the child's local layout instead of its world position.
        /// </summary>
        static GameObject Button(GameObject panel, string name)
        {
            var go = new GameObject(name, typeof(Image), typeof(Button));
            go.transform.SetParent(panel.transform, false);
            return go;
        }

        [Fact]
        public void DeviceArtFollowsTheDeviceInUse()
        {
            BootToMainMenu();
            var go = new GameObject("Prompt", typeof(Image));
            // Activation is held back so that Unity delays the component's Awake and OnEnable
            // until all three sprites are assigned.
            go.SetActive(false);
            var art = go.AddComponent<ImageByController>();
            art.desktop = Sprite("desktop");
            art.playStation = Sprite("ps");
            art.xbox = Sprite("xbox");
            go.SetActive(true);
            var image = go.GetComponent<Image>();
            // No pad is attached yet, so the desktop art is expected as soon as the object is
            // enabled, before any frame runs.
            Assert.Equal("desktop", image.sprite.name);

            // An Xbox360-style device counts as the one in use only after it reports input, so
            // DPadDown is held through a frame for InControl and the component to see it.
            var pad = new InputDevice("Pad") { DeviceStyle = InputDeviceStyle.Xbox360 };
            InputManager.AttachDevice(pad);
            pad.SetControlValue(InputControlType.DPadDown, 1f);
            Engine.Frame();
            Assert.Equal("xbox", image.sprite.name);
            // The pad is released first, so the arrow-key press alone is what makes the keyboard
            // the device in use again.
            pad.SetControlValue(InputControlType.DPadDown, 0f);
            Engine.Frame();
            Press(KeyCode.DownArrow);
            Assert.Equal("desktop", image.sprite.name);
        }

        [Fact]
        public void LanguageDropdownShowsAndSetsTheLanguage()
        {
            BootToMainMenu();
            // The language is set before the changer is enabled, so it can pick the matching
            // option at startup; "es" is index 1 in the list below.
            GameManager.SettingsController.Language = "es";
            var go = new GameObject("Language");
            go.SetActive(false);
            var dropdown = go.AddComponent<Dropdown>();
            dropdown.AddOptions(new List<string> { "en", "es", "fr" });
            go.AddComponent<DropdownLanguageChanger>();
            go.SetActive(true);
            Engine.Frame();
            Assert.Equal(1, dropdown.value);

            // Unity's Dropdown fires onValueChanged when value is set, so the settings, the
            // dialogue system's language and the config file are all checked with no frame in
            // between; index 2 is "fr".
            dropdown.value = 2;
            Assert.Equal("fr", GameManager.SettingsController.Language);
            Assert.Equal("fr", PixelCrushers.DialogueSystem.Localization.Language);
            Assert.Contains("<Language>fr</Language>", System.IO.File.ReadAllText(System.IO.Path.Combine(DataPath, "Config.cfg")));
        }

        [Fact]
        public void CanvasPilePushesAndPopsPanelsAndStartGamePlaysTheMoviesThenTheLevel()
        {
            BootToMainMenu();
            var root = new GameObject("Canvas");
            // The root stays inactive until the CanvasController's panel, scene and movie fields
            // are set.
            root.SetActive(false);
            var first = new GameObject("First");
            first.transform.SetParent(root.transform, false);
            var options = Button(first, "Options");
            var second = new GameObject("Second");
            second.transform.SetParent(root.transform, false);
            // Only the initial panel starts visible; the second one appears only through
            // GoForward.
            second.SetActive(false);
            var canvas = root.AddComponent<CanvasController>();
            canvas.initialPanel = first;
            canvas.initialScene = Boot.FirstLevel;
            // The second MovieTexture argument is the length in seconds, going by the credits
            // test, where a 2f movie reaches time 1 after 60 frames; this movie therefore lasts
            // one second.
            canvas.movies = new[] { new CrossPlatformMovie { movieTexture = new MovieTexture("Intro", 1f, AudioClip.Create("Intro", 441, 1, 44100, false)) } };
            root.SetActive(true);
            Engine.Frame();

            // Options is selected before leaving the first panel, so GoBack can be checked for
            // restoring the selection it left from.
            EventSystem.current.SetSelectedGameObject(options);
            canvas.GoForward(second);
            Engine.Frame();
            Assert.False(first.activeSelf);
            Assert.True(second.activeSelf);
            canvas.GoBack();
            Engine.Frame();
            Assert.True(first.activeSelf);
            Assert.False(second.activeSelf);
            Assert.Same(options, EventSystem.current.currentSelectedGameObject); // the button it left from

            // Thirty frames cover half of the one-second movie, so the state must still be
            // MainMenu; only after the movie ends does the level load and play begin.
            canvas.StartGame();
            Engine.Frames(30);
            Assert.Equal(GameManager.States.MainMenu, GameManager.State); // the movie plays first
            Assert.True(RunUntil(() => GameManager.State == GameManager.States.Playing && SceneManager.GetActiveScene().name == Boot.FirstLevel));
        }

        // An options row as the menu's scene would hold one: a swapper filled with its values.
        class Swapper : HorizontalSwapper
        {
            /// <summary>
            /// The values go in before base.Awake, so the swapper already has its three entries
            /// when its own startup runs.
            /// </summary>
            protected override void Awake()
            {
                content.AddRange(new[] { "Low", "Medium", "High" });
                base.Awake();
            }
        }

        [Fact]
        public void SwapperStepsThroughItsValuesAndPlatformOptionsHide()
        {
            BootToMainMenu();
            // The swapper shows its current value in the Text on its own object, which the asserts
            // read back.
            var go = new GameObject("Quality", typeof(Text));
            go.SetActive(false);
            var left = Button(go, "LeftHandler");
            var right = Button(go, "RightHandler");
            var swapper = go.AddComponent<Swapper>();
            go.SetActive(true);
            var heard = new List<string>();
            // The listener is added after activation, so only changes from here on are recorded.
            swapper.onValueChange.AddListener(heard.Add);

            // Starting at Low: the right click gives Medium, one move gives High, and the next
            // move stays at the end but still reports High; the left click then gives Medium.
            right.GetComponent<Button>().onClick.Invoke();
            swapper.OnMove(new AxisEventData(EventSystem.current) { moveDir = MoveDirection.Right });
            swapper.OnMove(new AxisEventData(EventSystem.current) { moveDir = MoveDirection.Right }); // clamped
            left.GetComponent<Button>().onClick.Invoke();
            Assert.Equal(new[] { "Medium", "High", "High", "Medium" }, heard);
            Assert.Equal("Medium", go.GetComponent<Text>().text);
            // With circular navigation on, stepping right from Medium gives High and then wraps
            // around to Low.
            swapper.circularNav = true;
            swapper.OnMove(new AxisEventData(EventSystem.current) { moveDir = MoveDirection.Right });
            swapper.OnMove(new AxisEventData(EventSystem.current) { moveDir = MoveDirection.Right });
            Assert.Equal("Low", go.GetComponent<Text>().text);

            // The null entry is passed to check that empty slots in the array are skipped; the row
            // is deactivated and the swapper and both its arrow buttons stop being interactable.
            MainMenuController.DisableMenuOptions(new[] { go.transform, null });
            Assert.False(go.activeSelf);
            Assert.False(swapper.interactable);
            Assert.False(left.GetComponent<Button>().interactable);
            Assert.False(right.GetComponent<Button>().interactable);
        }

        /// <summary>
        /// Only the Interact sprite is filled, since the InputImage below asks for the Interact
        /// action alone.
        /// </summary>
        static InputImageObject Art(string name)
        {
            var art = ScriptableObject.CreateInstance<InputImageObject>();
            art.Interact = Sprite(name);
            return art;
        }

        [Fact]
        public void ButtonArtFollowsTheDeviceAndTheKeyboardLayout()
        {
            BootToMainMenu();
            var ctl = new GameObject("InputImages");
            ctl.SetActive(false);
            var images = ctl.AddComponent<InputImageController>();
            images.xboxImages = Art("xbox");
            images.playstationImages = Art("ps");
            images.desktopImages_qwerty = Art("qwerty");
            images.desktopImages_azerty = Art("azerty");
            images.crossingSoulsStyle = ScriptableObject.CreateInstance<Candlelight.UI.HyperTextStyles>();
            ctl.SetActive(true);
            var go = new GameObject("E", typeof(Image));
            go.SetActive(false);
            go.AddComponent<InputImage>().Action = InputImageController.InputImageType.Interact;
            go.SetActive(true);
            Engine.Frame();
            var image = go.GetComponent<Image>();
            // With the keyboard in use and the default layout, the QWERTY desktop art is expected.
            Assert.Equal("qwerty", image.sprite.name);

            // A PlayStation4-style pad that reports input switches the art to the PlayStation set
            // after a frame.
            var pad = new InputDevice("Pad") { DeviceStyle = InputDeviceStyle.PlayStation4 };
            InputManager.AttachDevice(pad);
            pad.SetControlValue(InputControlType.DPadDown, 1f);
            Engine.Frame();
            Assert.Equal("ps", image.sprite.name);
            pad.SetControlValue(InputControlType.DPadDown, 0f);
            Engine.Frame();
            Press(KeyCode.DownArrow);
            Assert.Equal("qwerty", image.sprite.name);
            // Changing the keyboard layout setting swaps the art at once, with no frame run.
            GameManager.SettingsController.KeyboardLayout = "AZERTY";
            Assert.Equal("azerty", image.sprite.name);
        }

        [Fact]
        public void LocalizedTextFollowsTheLanguageAndButtonsSoundOnSelect()
        {
            // The table's value lists line up with its language list: index 0 is "en" and index 1
            // is "es".
            var table = ScriptableObject.CreateInstance<PixelCrushers.DialogueSystem.LocalizedTextTable>();
            table.languages.AddRange(new[] { "en", "es" });
            var field = new PixelCrushers.DialogueSystem.LocalizedTextTable.LocalizedTextField { name = "_NewGame" };
            field.values.AddRange(new[] { "New Game", "Nueva partida" });
            table.fields.Add(field);
            Boot.Prepare();
            // These asset keys match the Menu database and Menus font that the label selects
            // below, so the label finds its table and font through them.
            Engine.Assets["Localization/Menu"] = table;
            Engine.Assets["Fonts/Menus"] = new Font("Menus");
            BootToMainMenu();

            var go = new GameObject("Label", typeof(Text), typeof(AudioSource));
            // The text starts as the field key "_NewGame", which TextLocalized replaces with the
            // value for the current language.
            go.GetComponent<Text>().text = "_NewGame";
            go.SetActive(false);
            var label = go.AddComponent<TextLocalized>();
            label.localizedDatabase = i18n.LocalizedDatabaseEnum.Menu;
            label.languageFont = i18n.LanguageFontEnum.Menus;
            go.AddComponent<UIButtonAudio>().onSelect = AudioClip.Create("select", 4410, 1, 44100, false);
            go.SetActive(true);
            Engine.Frame();
            Assert.Equal("New Game", go.GetComponent<Text>().text);
            Assert.Equal("Menus", go.GetComponent<Text>().font.name);
            // Switching to Spanish relocalizes the label straight away, with no frame.
            GameManager.SettingsController.Language = "es";
            Assert.Equal("Nueva partida", go.GetComponent<Text>().text);

            // The Button makes the object selectable; selecting it through the EventSystem is
            // expected to start the onSelect clip on the object's AudioSource.
            go.AddComponent<Button>();
            EventSystem.current.SetSelectedGameObject(go);
            Assert.True(go.GetComponent<AudioSource>().isPlaying);
        }

        [Fact]
        public void IntroMoviesPlayThenTheMainMenuLoads()
        {
            // Only Prepare is run here, not the full boot, so the scene builder below supplies the
            // camera, the Starter and the videos itself.
            Boot.Prepare();
            var movieTime = 0;
            Engine.SceneBuilders["Intro"] = () =>
            {
                new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
                var starter = new GameObject("Starter");
                // The Starter is filled while inactive, so it starts in the Initializing state
                // with a party config holding Chris alone.
                starter.SetActive(false);
                var s = starter.AddComponent<Starter>();
                s.initialState = GameManager.States.Initializing;
                s.playerManagerConfig = ScriptableObject.CreateInstance<PlayerManagerConfig>();
                s.playerManagerConfig.Add(new CharacterConfig(CharacterNames.Chris, false, true, true), Realms.Living);
                starter.SetActive(true);
                var go = new GameObject("Videos");
                go.SetActive(false);
                var videos = go.AddComponent<LoadVideos>();
                // The movies field is written through Inspector.Set, the way the inspector would
                // set it; the movie lasts two seconds.
                Inspector.Set(videos, "movies", new[] { new CrossPlatformMovie { movieTexture = new MovieTexture("Intro", 2f, AudioClip.Create("Intro", 441, 1, 44100, false)) } });
                go.SetActive(true);
            };
            SceneManager.LoadScene("Intro");
            // Sixty frames cover one of the two seconds, so the Intro scene must still be active.
            Engine.Frames(60);
            Assert.Equal("Intro", SceneManager.GetActiveScene().name); // the movie is still playing
            Assert.True(RunUntil(() => GameManager.State == GameManager.States.MainMenu && SceneManager.GetActiveScene().name == Boot.MainMenuScene));
        }

        [Fact]
        public void MenuOverlaysFlickerTheirAlpha()
        {
            var pulse = new GameObject("Press", typeof(Image)).GetComponent<Image>();
            // A 0.5 s fade time gives the pulse a full swing down and back in 60 frames, as the
            // next two asserts check.
            pulse.gameObject.AddComponent<FadeColor>().time = 0.5f;
            var overlay = new GameObject("Overlay", typeof(Image));
            overlay.SetActive(false);
            var once = overlay.AddComponent<MainMenuOverlay>();
            once.oneTime = true;
            // The one-time overlay is expected to settle at this start alpha, which is read back
            // from its canvas renderer once the fades are done.
            once.startAlpha = 0.25f;
            overlay.SetActive(true);
            var sprite = new GameObject("Glow", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            sprite.color = new Color(1f, 0.5f, 0.5f, 1f);
            sprite.gameObject.SetActive(false);
            sprite.gameObject.AddComponent<SpriteRendererOverlay>();
            sprite.gameObject.SetActive(true);

            Engine.Frames(30); // 0.5 s: the pulse is down, the overlays wait their start delay
            Assert.True(pulse.color.a < 0.05f);
            Assert.Equal(1f, sprite.color.a);
            Engine.Frames(30);
            Assert.True(pulse.color.a > 0.95f);
            Engine.Frames(60); // 2 s: both have faded (0.5 to 1 s each way)
            Assert.Equal(0.25f, overlay.GetComponent<Image>().canvasRenderer.GetAlpha(), 3);
            Assert.True(sprite.color.a < 1f);
            sprite.gameObject.SetActive(false);
            // Deactivating the sprite overlay is expected to give the renderer back the color it
            // had before the fades.
            Assert.Equal(new Color(1f, 0.5f, 0.5f, 1f), sprite.color);
        }

        [Fact]
        public void UICanvasScalesToTheScreenHeightOnEachSceneLoad()
        {
            var cam = new GameObject("UI Camera", typeof(Camera));
            cam.tag = "UICamera";
            // The camera and canvas survive the "Next" load, so the scaler can be checked on them
            // again after it.
            UnityEngine.Object.DontDestroyOnLoad(cam);
            var go = new GameObject("HUD Canvas", typeof(Canvas), typeof(CanvasScaler));
            UnityEngine.Object.DontDestroyOnLoad(go);
            go.AddComponent<UIScaler>();
            // A factor of 4 at the harness's default screen, and 720 / 270 ≈ 2.667 after the
            // switch to 720 pixels high, fit a factor of screen height divided by 270.
            Assert.Equal(4f, go.GetComponent<CanvasScaler>().scaleFactor);
            Assert.Same(cam.GetComponent<Camera>(), go.GetComponent<Canvas>().worldCamera);

            Screen.SetResolution(1280, 720, true);
            // An empty builder gives "Next" a scene to load; the frame after the load lets the
            // scaler run again.
            Engine.SceneBuilders["Next"] = () => { };
            SceneManager.LoadScene("Next");
            Engine.Frame();
            Assert.Equal(720f / 270f, go.GetComponent<CanvasScaler>().scaleFactor, 3);
        }

        [Fact]
        public void AMovieAdvancesOncePerFrameAndEndsIntoItsAction()
        {
            BootToMainMenu();
            // The search includes inactive children, because the movie player is inactive whenever
            // no movie is playing, as the last asserts show.
            var player = GameManager.Instance.GetComponentInChildren<CrossPlatformMoviePlayer>(true);
            bool done = false;
            GameManager.SceneController.PlayMovies(new CrossPlatformMovie { movieTexture = new MovieTexture("Credits", 2f, AudioClip.Create("Credits", 441, 1, 44100, false)) },
                                                   () => done = true);
            // Sixty frames are one second of the two-second credits, so the current time reads 1.0
            // to one decimal and the movie is still playing.
            Engine.Frames(60);
            Assert.Equal(1f, player.GetCurrentTime(), 1);
            Assert.True(player.IsMoviePlaying());
            // Up to three more seconds are given for the movie to end and call its action;
            // afterwards the player object is turned off.
            Assert.True(RunUntil(() => done, 3f));
            Assert.False(player.gameObject.activeSelf);
            Assert.False(player.IsMoviePlaying()); // stopped: no movie
        }
    }
}
