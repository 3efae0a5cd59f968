using InControl;
using System;
using System.Collections.Generic;
using MonsterLove.StateMachine;
using UnityEngine;
using CrossingSouls.SaveSystem;
using Colorful;
using CrossingSouls;
using CrossingSouls.Core;
using PixelCrushers.DialogueSystem;
using UnityEngine.SceneManagement;

/**
 * GameManager handles all the important stuff related to the game as a state machine.
 * Organizes the calls of Gameplay, HUDController, GUIController, Player, Realms, NPCs, Sound, Level design and UI.
 */
[Prefab("Managers/GameManager", true)]
public class GameManager : StateBehaviour {
    public static bool debugMode;

    private bool _devMode;

    // PlayerManagersData is a ScriptableObject to store data before Player spawn.
    // Data like: Initial Character, named of preloaded characters, etc.
    private PlayerManagerConfig _playerManagerConfig;

    // if the game is ready to play or there is some configuration pending.
    private bool _GameConfigured;

    private bool _IsInitializeGameManager;

    // The scene controler has all the data of the current Scene
    private SceneController _sceneController;

    // Will be initialized and handled in InputProfileController.
    // The InControl Manager. Class who handle directly input sources.
    private InControlManager _inControl;
    private InControlInputModule _incontrolInputModule;
    private InputProfileController _inputDeviceController;

    // The SerializerController Provide way to Save and load game saves
    private SerializedManager _serializedManager;

    // DialogueManager Controller, has many Configurations and Databases
    private DialogueSystemController _dialogueSystem;

    // Our central camera: All important camera controls.
    private CameraController _CSCamera;

    // Manage how Quest Hints works. Call HUD Quest Hints and transfer Idle Hints When player stop in time
    private CrossingSouls.Quest.QuestTrackerController _questTrackerController;

    // Realm Manager:
    // Control todas las caracteristicas de los reinos: Cambio de sprites, tintes, reinos existentes y otras cosas
    // Flags to handle realm status: Realm Active, Realm Switching.
    // Fade de shaders, controladores de respuestas
    private RealmManager _realmManager;

    // State machine: Provide similar syntax to Unity's MonoBehaviours, 
    // But in this way Update() is going to be called only when is necesary
    // Instead calling in each Update.
    private StateEngine _stateEngine;

    // Control all in-game settings. Use this when you need configure something, is easy to add.
    private SettingsController _settingsController;

    // Achivement Controller will handle achivement events and its realizated through onUnlockAchievement()
    private IAchivement _achivementController;

    // Property to access all sigleton
    #region GetterProperties
    public static InputProfileController InputDeviceController { get { return Instance._inputDeviceController; } }
    public static States State { get { return (States)Instance.GetState(); } }
    public static RealmManager RealmManager { get { return Instance._realmManager; } }
    public static SceneController SceneController { get { return Instance._sceneController; } }
    public static InControlManager InControl { get { return Instance._inControl; } }
    public static InControlInputModule IncontrolInputModule { get { return Instance._incontrolInputModule; } }
    public static DialogueSystemController DialogueSystem { get { return Instance._dialogueSystem; } }
    public static CameraController CSCamera {
        get {
            if(Instance._CSCamera == null) {
                Instance.SearchAndLinkCamera();
            }
            return Instance._CSCamera;
        }
    }
    public static CrossingSouls.Quest.QuestTrackerController QuestTrackerController { get { return Instance._questTrackerController; } }
    public static SerializedManager SerializedManager { get { return Instance._serializedManager; } }
    public static SettingsController SettingsController { get { return Instance._settingsController; } }
    public static IAchivement AchivementController { get { return Instance._achivementController; } }
    #endregion

    public static event Action<States> OnStateChanged;

    // Possible States of the game.
    public enum States {
        Initializing,
        MainMenu,
        Loading,
        Arcade,
        Playing,
        CharacterDead,
        GameOver,
        Dialogue,
        Cutscene,
        InGameCutscene,
        IngameMenu,
        Saving
    }

    // Freeze durations in hundredths of a second.
    public enum FreezeTemplates {
        VeryLow = 6,
        Low = 10,
        Medium = 13,
        High = 17,
        VeryHigh = 20
    }

    public static bool ApplicationIsQuitting { get; private set; }

    // Use this for initialization
    public void Init(bool devMode, States _initialState, PlayerManagerConfig playerManagerConfig = null) {

        if(_IsInitializeGameManager)
            return;

        // Set developer mode
        debugMode = _devMode = devMode;
        // Set the configuration for the current Scene
        _playerManagerConfig = playerManagerConfig;


        if(_initialState != States.Initializing) {
            InitializeGameManager();
        }
        // Initial State
        Initialize<States>();
        ChangeState(_initialState);
    }

    /// <summary>
    /// Initilize subsystems requiered to run in all contexts when no scene is loaded aka. main-menu scene
    /// </summary>
    void InitializeGameManager() {

        if(debugMode) {
            Debug.Log("<b>===== Initializing GameManager =====</b>");
        }

        // Get all needed controllers: InControl Manager, Settings Controller => Brightness, Gamma, Audio, Language, etc.
        _inControl = GetComponentInChildren(typeof(InControlManager)) as InControlManager;
        _incontrolInputModule = _inControl.GetComponent(typeof(InControlInputModule)) as InControlInputModule;
        _settingsController = new SettingsController(GetComponentInChildren<BrightnessContrastGamma>());

        // Will started the input device, detect and attach the JoystickBase InputProfile
        _inputDeviceController = new InputProfileController(_incontrolInputModule);
        // Realm Manager
        _realmManager = GetComponentInChildren(typeof(RealmManager)) as RealmManager;
        // Scene Controller
        _sceneController = GetComponentInChildren(typeof(SceneController)) as SceneController;
        // Dialogue system: Loading Databases and configuration
        _dialogueSystem = GetComponentInChildren(typeof(DialogueSystemController)) as DialogueSystemController;
        // Quest Tracker Controller: Can show Quest hints
        _questTrackerController = _dialogueSystem.GetComponent(typeof(CrossingSouls.Quest.QuestTrackerController)) as CrossingSouls.Quest.QuestTrackerController;

        // Achivement Controller Initziation
        _achivementController = new SteamController();

        // Save system (Runtime)
        _serializedManager = new SerializedManager(3);

        if(_achivementController == null) {
            _achivementController = new AchivementEmpty();
            Debug.Log("GameManager: active achivementController is empty: " + _achivementController);
        }
        else {
            Debug.Log("GameManager: active achivementController is: " + _achivementController);
        }

        _IsInitializeGameManager = true;

        if(debugMode) {
            Debug.Log("<b>===== GameManager Initialized successfully =====</b>");
        }
    } // End InitializeGameManager()

    /// <summary>
    /// Configure all the subsystems that require a running game aka. game-scene is loaded
    /// </summary>
    void ConfigureGame() {
        if(debugMode) {
            Debug.Log("    <b>===== Configuring Game =====</b>");
        }

        // GUI initialization
        CrossingSouls.GUI.GUIController.Instance.Init();
        // Will Function together with an SceneController.
        CrossingSouls.Player.PlayerManager.Instance.Init(_playerManagerConfig);
        // Realm Status Initialization: theirs characters and shaders.
        RealmManager.Init();
        // Dialogue System Lua Function registration
        var _luaRegisterFunctionsManager = _dialogueSystem.GetComponent(typeof(LuaRegisterFunctionsManager)) as LuaRegisterFunctionsManager;
        _luaRegisterFunctionsManager.Registration();

        if(debugMode) {
            Debug.Log("    <b>===== Game Configured Successfully =====</b>");
        }

        _GameConfigured = true;
    }

    // Use this for initialization
    void Awake() {
        // subscribe to state changes
        _stateEngine = GetComponent(typeof(StateEngine)) as StateEngine;
        _stateEngine.Changed -= StateChanged;
        _stateEngine.Changed += StateChanged;
    }

    void OnEnable() {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void OnDisable() {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    //if a new scene is loaded, search for a linked camera to that scene and move it to the new scene.
    void OnSceneLoaded(UnityEngine.SceneManagement.Scene newScene, LoadSceneMode mode) {
        if(newScene.buildIndex > 0) {
            SearchAndLinkCamera();
        }
    }

    void OnApplicationQuit() {
        ApplicationIsQuitting = true;

        PlayerPrefs.DeleteKey("Screenmanager Resolution Width");
        PlayerPrefs.DeleteKey("Screenmanager Resolution Height");
        PlayerPrefs.DeleteKey("Screenmanager Is Fullscreen mode");
        PlayerPrefs.DeleteKey("SplashController");
    }

    void OnDestroy() {
        if(debugMode) {
            Debug.Log("<b>Destroying GameManager</b>");
        }
        // cleanup for StateEngine subscription
        _stateEngine.Changed -= StateChanged;
        if(_instance == this) {
            Destroy(_instance);
        }
    }

    protected override void ChangeState(Enum newState) {
        if(debugMode) {
            Debug.Log("<b>Cambiando a: <color=green>" + ((States)newState).ToString() + "</color> at frame: " + Time.frameCount + " en escena \"" + SceneManager.GetActiveScene().name + "\"</b>");
        }
        base.ChangeState(newState);
    }

    /// <summary>
    /// Change the velocities of all the objects in the current scene to give a bullet-time effect for fased action frames
    /// </summary>
    /// <param name="freezeTemplate">
    /// Use enum for easy acces to requiered templates.
    /// Enum values is equal to default value passed.
    /// Por ejemplo en el enum VeryLow = 6 equivale  a float actualTime = (int)freezeTemplate / 100f;
    /// Own templates can be made but there are some examples for the common use cases.
    /// </param>
    public static void FreezeGame(FreezeTemplates freezeTemplate, float delay = 0, Action action = null) {
        float actualTime = (int)freezeTemplate / 100f;
        if(delay > 0) {
            Instance.StartCoroutine(new WaitForSecondsWithAction(delay, () => {
                // use UNITY BUG. Set 0 for timeScale its bugged!, for this reason is 0.0001f. Don't trust in unity timeScale.
                Time.timeScale = .0001f;
                Instance.StartCoroutine(new WaitForSecondsRealtimeWithAction(actualTime, () => {
                    if(State != States.IngameMenu) {
                        Time.timeScale = 1;
                    }
                    if(action != null)
                        action();
                }));
            }));
        }
        else {
            // use UNITY BUG. Set 0 for timeScale its bugged!, for this reason is 0.0001f. Don't trust in unity timeScale.
            Time.timeScale = .0001f;
            Instance.StartCoroutine(new WaitForSecondsRealtimeWithAction(actualTime, () => {
                if(State != States.IngameMenu) {
                    Time.timeScale = 1;
                }
                if(action != null)
                    action();
            }));
        }
    } // End FreezeGame(float delay).

    public static void ChangeState(States newState) {
        Instance.ChangeState((Enum)newState);
    }

    /// <summary>
    /// Al suceder un cambio de estado se lanza un evento si es que hay algún subscriptor de dicho evento,
    /// así el controlador del Juego puede ser deslindado de otros subsistemas
    /// </summary>
    /// <param name="newState">El nuevo estado del juego</param>
    void StateChanged(Enum newState) {
        if(OnStateChanged != null) 
            OnStateChanged((States)newState);
    }

    /// <summary>
    /// Delete all current attributes to restore initial state, like remove player instance.
    /// </summary>
    void ResetGame() {
        if(_GameConfigured) {
            // Stop DialogueSystem
            if(DialogueSystem.IsConversationActive) {
                DialogueSystem.StopConversation();
            }
            // Hide Cinematics bars
            SceneController.CinematicsBars.Hide(0);
            // Reset the dialogue databases, keeping all loaded ones
            _dialogueSystem.ResetDatabase(DatabaseResetOptions.KeepAllLoaded);
            // UnRegister and Register Lua Functions
            var _luaRegisterFunctionsManager = _dialogueSystem.GetComponent(typeof(LuaRegisterFunctionsManager)) as LuaRegisterFunctionsManager;
            _luaRegisterFunctionsManager.Unregistration();
            _luaRegisterFunctionsManager.Registration();
            // Clear all saves
            SerializedManager.Reset();
            // Clear Inventory
            CrossingSouls.GUI.GUIController.InventaryController.Reset();
            // Clear DPAD info
            CrossingSouls.GUI.GUIController.Dpad.Reset();
            // Reset Player's Manager
            _playerManagerConfig = ScriptableObject.CreateInstance<PlayerManagerConfig>();
            _playerManagerConfig.Add(new CharacterConfig(CharacterNames.Chris, false, true, true), Realms.Living);
            _playerManagerConfig.canSwitch = false;
            _playerManagerConfig.hasDuatStone = false;

            // Destruimos al jugador actual
            Destroy(CrossingSouls.Player.PlayerManager.Instance.gameObject);

            // restart game on next time.
            _GameConfigured = false;
        }
    }

    public void SaveSlotLua(double slotIndex) {
        // Perform the saving with pre-established name of scene
        if(_serializedManager.SaveSlot((int)slotIndex, SceneManager.GetActiveScene().name, FindObjectOfType<SceneInfo>())) {
            CrossingSouls.HUD.HUDController.EventNotification.ShowSaveNotification();
        }
    }

    void SearchAndLinkCamera() {
        // Camera.main             = Gets or sets the first enabled Camera component that is tagged "MainCamera".
        // Search for our camera custom component
        GameObject _cameraObject = Camera.main != null ? Camera.main.gameObject : null;
        if(_cameraObject != null) {
            _CSCamera = _cameraObject.GetComponent(typeof(CameraController)) as CameraController;
            // If the current scene has not our camera custom component, add it.
            if(_CSCamera == null) {
                _CSCamera = _cameraObject.AddComponent(typeof(CameraController)) as CameraController;
            }
        }
    }

    public void SetActiveGameplayHUD(bool value) {
        // Enemy Healt
        CrossingSouls.HUD.HUDController.EnemyHealth.gameObject.SetActive(value);
        CrossingSouls.HUD.HUDController.PlayersHUD.SetActive(value);
        // DPAD
        CrossingSouls.GUI.GUIController.Dpad.SetActive(value);
    }

    #region States

    void Initializing_Enter() {
        InitializeGameManager();
    }

    void MainMenu_Enter() {
        if(_GameConfigured) {
            SetActiveGameplayHUD(false);
            // Restore default game status.
            ResetGame();
        }
        // Set default input for this state
        _inputDeviceController.AttachMenuInputProfile();
    }

    void MainMenu_Exit() {
        _inputDeviceController.DetachMenuInputProfile();
    }

    void Loading_Enter() {
        if(_GameConfigured) {
            Singleton<PrefabPoolingManager>.Instance.Clean();
            SetActiveGameplayHUD(false);
            if(DialogueManager.IsConversationActive) {
                DialogueManager.StopConversation();
            }
        }
        else {
            ConfigureGame();
        }
        _inputDeviceController.AttachDialgueInputProfile();
    }

    void Loading_Exit() {
        _inputDeviceController.DetachDialogueInputProfile();
    }

    void Arcade_Enter() {
        SetActiveGameplayHUD(false);
        CrossingSouls.Player.PlayerManager.SetActive(false);
        _inputDeviceController.AttachArcadeInputProfile();
    }

    void Arcade_Exit() {
        _inputDeviceController.DetachArcadeInputProfile();
    }

    void Playing_Enter() {
        if(!_GameConfigured) {
            ConfigureGame();

            if(_devMode) {
                var _sp = GameObject.Find("StartingPoint");
                if(_sp != null) CrossingSouls.Player.PlayerManager.MovePlayerAndCameraTo(_sp.transform.position, Mathf.RoundToInt(_sp.transform.eulerAngles.z));
            }
        }
        CrossingSouls.Player.PlayerManager.SetActive(true);
        SetActiveGameplayHUD(true);
        _inputDeviceController.AttachPlayerInputProfile();
    }

    void Playing_Exit() {
        _inputDeviceController.DetachPlayerInputProfile();
    }

    void CharacterDead_Enter() {

    }

    void CharacterDead_Update() {
    }

    void CharacterDead_Exit() {
    }

    void GameOver_Enter() {
        SetActiveGameplayHUD(false);
        _inputDeviceController.AttachMenuInputProfile();
        InputManager.ActiveDevice.StopVibration();
    }

    void GameOver_Exit() {
        _inputDeviceController.DetachMenuInputProfile();
        // Begin game again
        CrossingSouls.Player.PlayerManager.Instance.ActiveCharacter.ResetCharacterStatus();
    }

    void Dialogue_Enter() {
        CrossingSouls.Player.PlayerManager.Instance.ActiveCharacter.ResetCharacterStatus();
        _inputDeviceController.AttachDialgueInputProfile();
    }

    void Dialogue_Exit() {
        _inputDeviceController.DetachDialogueInputProfile();
    }

    void Cutscene_Enter() {
        CrossingSouls.Player.PlayerManager.SetActive(false);
        SetActiveGameplayHUD(false);
    }

    void InGameCutscene_Enter() {
        if(_GameConfigured) {
            SetActiveGameplayHUD(false);
        }
        _inputDeviceController.AttachDialgueInputProfile();
    }

    void InGameCutscene_Exit() {
        _inputDeviceController.DetachDialogueInputProfile();
    }

    void IngameMenu_Enter() {
        Time.timeScale = 0.0000001f; // As we don't use Time.timeScale, but if there is a cutscene to show, it can go back to playing normally.
        _inputDeviceController.AttachInventoryPauseInputProfile();
    }

    void IngameMenu_Exit() {
        if(Time.timeScale != 1) {
            Time.timeScale = 1;
        }
        _inputDeviceController.DetachInventoryPauseInputProfile();
    }

    void Saving_Enter() {

    }
    void Saving_Update() {

    }
    void Saving_Exit() {

    }

    #endregion

    //** Singleton Holder **//
    protected static GameManager _instance = null;

    /// <summary>
    /// Whether the instance exists.
    /// </summary>
    public static bool IsAwake {
        get {
            return _instance != null;
        }
    }
    public static GameManager Instance {
        get {
            Type t = typeof(GameManager);

            if(_instance == null) {
                _instance = (GameManager)FindObjectOfType(t);
                if(_instance == null) {
                    string instanceName = t.ToString();
                    GameObject instanceGO = GameObject.Find(instanceName);
                    if(instanceGO == null) {
                        bool hasPrefabAttribute = Attribute.IsDefined(t, typeof(PrefabAttribute));
                        if(hasPrefabAttribute) {
                            PrefabAttribute attribute = (PrefabAttribute)Attribute.GetCustomAttribute(t, typeof(PrefabAttribute));
                            string prefabName = attribute.Name;
                            bool isDontDestroy = attribute.Persintent;
                            try {
                                if(prefabName != string.Empty) {
                                    instanceGO = (GameObject)Instantiate(Resources.Load(prefabName, typeof(GameObject)));
                                    // Using a name on instance it will cause conflics, for this reason we ignore the last 7(len of "(clone)") characteres
                                    instanceGO.name = instanceGO.name.Remove(instanceGO.name.Length - 7, 7);
                                }
                                else {
                                    instanceGO = new GameObject(instanceName);
                                }
                            } catch(Exception ex) {
                                Debug.LogError("could not instantiate prefab even though prefab attribute was set: " + ex.Message + "\n" + ex.StackTrace);
                            }
                        }
                        if(instanceGO == null) {
                            instanceGO = new GameObject();
                            instanceGO.name = instanceName;
                        }

                    }
                    _instance = instanceGO.GetComponent<GameManager>();
                    if(_instance == null) {
                        _instance = instanceGO.AddComponent<GameManager>();
                    }

                    GameObject singletonObject;
                    singletonObject = GameObject.Find("Singletons");
                    if(singletonObject == null) {
                        singletonObject = new GameObject("Singletons");
                        DontDestroyOnLoad(singletonObject);
                    }
                    _instance.gameObject.transform.SetParent(singletonObject.transform);
                }
                else {
                    int nrOfInstances = FindObjectsOfType(t).Length;
                    if(nrOfInstances > 1) {
                        Debug.LogError("Singleton: there are " + nrOfInstances + " of " + t.Name);
                        throw new Exception("Too many (" + nrOfInstances + ") prefab singletons of type: " + t.Name);
                    }
                }
            }
            return _instance;
        }
    }
}
