/*
 * Runs scene transitions: it covers the screen with a fade overlay, sets transition snapshots on
 * the audio mixers and loads the next scene asynchronously. Once SceneManager reports the load, it
 * places the player and clears the overlay. LoadLevel and LoadLevelByID store the pending
 * transition in _sharedInfo and set _isLoading, so later requests are ignored until
 * OnSceneLoadedCO finishes. The loading coroutine either loads at once or first plays a Charlie
 * conversation that holds scene activation until its dialogue is clicked. In this class FadeIn
 * means the overlay rising to opaque and FadeOut means it clearing, and every fade, blink and
 * flash uses that one image.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using PixelCrushers.DialogueSystem;

using DG.Tweening;

using CrossingSouls;
using CrossingSouls.Player;
using CrossingSouls.Audio;

public class SceneLoader : MonoBehaviour
{
    #region Private Sub-Class

    /// <summary>
    /// Where the player appears in the loaded scene: the exit point position, the level value
    /// passed to MovePlayerAndCameraTo, and the direction to face and walk.
    /// </summary>
    private class TeleportData
    {
        public Vector2 position;
        public int     level;
        public ViewingDirections exitViewDirection;

        public TeleportData( Vector2 pos, int level, ViewingDirections viewDirection )
        {
            position = pos;
            this.level = level;
            this.exitViewDirection = viewDirection;
        }

        public override string ToString()
        {
            return string.Format( "[TeleportData] position: {0}, level: {1}", position, level );
        }
    }

    #endregion

    #region Private Struct

    /// <summary>
    /// Parameters of the one pending transition. LoadLevel or LoadLevelByID writes them, and both
    /// the loading coroutine and the sceneLoaded handler read them later, because the handler runs
    /// in a later frame with no arguments of its own. Being a struct, it is replaced whole by each
    /// accepted request.
    /// </summary>
    private struct SharedInfo
    {
        public string SceneName;
        public string IdOfNextScene;
        public float FadeIn;
        public float FadeOut;
        public Color FadeColor;
        public string CharliePhrase;
        public System.Action ActionAfterLoad;
        public GameManager.States NextStateAfterLoad;
        public CrossingSouls.Audio.SceneAudioInfo CurrentSceneAudioInfo;
        public CrossingSouls.Audio.SceneAudioInfo NextSceneAudioInfo;
    }

    #endregion

    #region Constants

    private const string _loadingScreen = "LoadingScreen";

    #endregion
    #region Properties

    // Referencias del editor
    public Image loadingPiramid;

    // PRIVATE VARIABLES
    private Canvas _canvas;
    /// <summary>
    /// Full-screen overlay; the fade methods animate its CanvasRenderer color and alpha, not
    /// Image.color.
    /// </summary>
    private Image _fadeImage;
    /// <summary>
    /// Set only on the Charlie path, where the click callback needs it to release scene activation;
    /// PiramidLogic also polls it.
    /// </summary>
    private AsyncOperation _async;

    // OTROS
    private bool _isLoading = false;

    // SHARED INFORMATION
    private SharedInfo _sharedInfo;

    #endregion
    #region Methods

    #region MonoBehaviour

    /// <summary>
    /// Uses the first Image found on this object or its children as the overlay and starts it
    /// transparent. Image.color is set to white because the CanvasRenderer color multiplies it,
    /// which leaves the tint entirely to the SetColor calls.
    /// </summary>
    void Awake()
    {
        _fadeImage = GetComponentInChildren( typeof(Image) ) as Image;
        _fadeImage.canvasRenderer.SetAlpha(0f);
        _fadeImage.color = Color.white;

        loadingPiramid.gameObject.SetActive(false);
    }

    /// <summary>
    /// Removing before adding keeps OnSceneLoaded registered exactly once on the static sceneLoaded
    /// event; OnDestroy removes it so the event never calls into a destroyed loader.
    /// </summary>
    void Start()
    {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void OnDestroy()
    {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Looks the Canvas up on first use and caches it.
    /// </summary>
    public Canvas Canvas
    {
        get {
            if ( _canvas == null ) {
                _canvas = GetComponent(typeof(Canvas)) as Canvas;
            }

            return _canvas;
        }
    }

    #endregion

    #region Load Level

    /// <summary>
    /// Fires for every scene load SceneManager reports, not only those started here, and each run
    /// uses whatever _sharedInfo was last stored.
    /// </summary>
    void OnSceneLoaded(UnityEngine.SceneManagement.Scene newScene, UnityEngine.SceneManagement.LoadSceneMode mode)
    {
        StartCoroutine( OnSceneLoadedCO(newScene, mode) );
    }

    /// <summary>
    /// Order matters here. The scene's serialized data is loaded and the realm adjusted first, and
    /// the player is placed before the camera parallax is reset. The custom action runs before any
    /// audio or fade change, and _isLoading is cleared only after the overlay has cleared and the
    /// state has been updated.
    /// </summary>
    IEnumerator OnSceneLoadedCO( Scene newScene, LoadSceneMode mode)
    {
        GameManager.SerializedManager.LoadScene_internal( newScene.name );

        Singleton<PlayerManager>.Instance.HideDuatCharacter();

        // In the Duat realm the camera effect jumps straight to the end of its "Duat ON" state
        // (normalized time 1). If the active character belongs to Duat, the living character with
        // the currently visible name is selected instead.
        if ( GameManager.RealmManager.isDuatRealm )
        {
            // Change Camera Effect to Duat
            var duatCam = Camera.main.GetComponentInChildren<DuatCamera>();
            duatCam.Animator.Play("Duat ON", 0, 1);
            duatCam.Animator.SetBool("IsDuat", true);

            // If we are loading the scene in Duat. restart it.
            if ( PlayerManager.ActiveCharacterRealm() == Realms.Duat ) {
                Singleton<PlayerManager>.Instance.SelectCharacter(
                    Realms.Living,
                    Singleton<PlayerManager>.Instance.LivingCharacters.VisibleCharacter.CharacterName
                );
            }
        }

        // TELEPORT CHARACTER
        //-------------------
        TeleportData info = GetTeleportInformation( _sharedInfo.IdOfNextScene );

        // info is null when no destination id was given, which is always the case through
        // LoadLevel, or when nothing matched; the player then stays where the scene put them.
        if ( info != null ) {
            // EstO hay que hacerlo porque estando activado no lo mueve a tiempo, nada mas empezar el juego
            PlayerManager.SetActive(false);
            PlayerManager.SetActive(true);

            // Mover el personaje a la posición correcta
            PlayerManager.MovePlayerAndCameraTo( info.position, info.level );

            // Darle velocidad
            Vector2 velocity = info.exitViewDirection.GetViewingDirectionVector().normalized * Singleton<PlayerManager>.Instance.ActiveCharacter.CharacterController.movementSpeed;
            Singleton<PlayerManager>.Instance.ActiveCharacter.Parent.SetLastViewDirection( info.exitViewDirection );    // IMPORTANT: Esto se debe de hacer antes de actualizar la animacion inicial
            Singleton<PlayerManager>.Instance.ActiveCharacter.CharacterAnimation.UpdateViewDirection();

            // The push waits FadeOut seconds and is skipped if the player manager has been
            // deactivated meanwhile. The velocity is the exit direction as a unit vector times the
            // character's movement speed, so speed 4 gives a velocity of length 4.
            StartCoroutine(new WaitForSecondsWithAction(_sharedInfo.FadeOut, () => {
                if ( Singleton<PlayerManager>.Instance.gameObject.activeInHierarchy ) {
                    Singleton<PlayerManager>.Instance.ActiveCharacter.Parent.CSRigidbody.SetVelocity( velocity, 0.3f );
                }
            }));
        }

        // SET CAMERA POSITION
        //--------------------
        GameManager.CSCamera.SetParallaxRootPosition();

        // CUSTOM ACTION BEFORE FADING
        //----------------------------
        if ( _sharedInfo.ActionAfterLoad != null ) {
            _sharedInfo.ActionAfterLoad();
        }

        // FADE OUT
        //---------

        // Check if we are are going from a Conversation with Charlie.
        if ( string.IsNullOrEmpty(_sharedInfo.CharliePhrase) == false ) {
            // Coming from a Charlie conversation, music and ambience first go to Mute All over 1
            // s, and this coroutine waits for that. After that, music and ambience are swapped
            // only when the next scene's clip differs from the one playing, so a shared track
            // carries on across the load without restarting.
            yield return StartCoroutine( AudioManager.Instance.SnapshotInMusicAmbience("Mute All", 1.0f) );
        }

        // Check if music changes (player will hear that transition)
        if ( _sharedInfo.NextSceneAudioInfo != null && AudioManager.Instance.MusicAudioSource.clip != _sharedInfo.NextSceneAudioInfo.Music )
            AudioManager.Instance.ChangeMusicClip( _sharedInfo.NextSceneAudioInfo.Music, volume: 1f );

        // Check if ambient changes (player will hear that transition)
        if ( _sharedInfo.NextSceneAudioInfo != null && AudioManager.Instance.AmbienceAudioSource.clip != _sharedInfo.NextSceneAudioInfo.Ambience )
            AudioManager.Instance.ChangeAmbientClip( _sharedInfo.NextSceneAudioInfo.Ambience, 0, 1f );

        // Start changing the Inner Scene Volume
        // NOTE: Music and Ambient last 2 seconds. FadeOut could be shorter
        float minFadeMusicAmbient = Mathf.Clamp( _sharedInfo.FadeOut*2, 0.5f, 3f );

        // Cambiamos el estado del SFX (para silenciar los SFX antiguos - Slienciamos de forma mas agresiva)
        AudioManager.Instance.SFXMixer.FindSnapshot( (_sharedInfo.NextSceneAudioInfo == null || _sharedInfo.NextSceneAudioInfo.SnapshotSFX == null) ? "Default" :
                                                                                                            _sharedInfo.NextSceneAudioInfo.SnapshotSFX.name ).TransitionTo( minFadeMusicAmbient );

        // Cambiamos el estado de la musica nueva (Crusate transition)
        AudioManager.Instance.MusicAmbienceMixer.FindSnapshot( (_sharedInfo.NextSceneAudioInfo == null || _sharedInfo.NextSceneAudioInfo.SnapshotBackground == null) ? "Default" :
                                                                                                                             _sharedInfo.NextSceneAudioInfo.SnapshotBackground.name ).TransitionTo( minFadeMusicAmbient );

        // Wait before Fadeout
        yield return new WaitForSeconds( _sharedInfo.FadeOut );
        

        // The snapshot blends above take Mathf.Clamp(FadeOut*2, 0.5, 3) seconds: FadeOut 0.2 gives
        // 0.5, 1 gives 2 and 2 gives 3. Missing scene audio data or an unset snapshot falls back
        // to each mixer's "Default". With the wait before it, the overlay is clear after about
        // twice FadeOut, plus the 1 s mute on the Charlie path.
        yield return StartCoroutine( FadeOutIEnumerator(_sharedInfo.FadeOut, _sharedInfo.FadeColor) );

        // Check de estado lo hacemos aqui, porque necesitamos que la pantalla este negra antes de revolcar el estado
        if ( GameManager.State == GameManager.States.Loading && GameManager.State != _sharedInfo.NextStateAfterLoad ) {
            // Only moves on from Loading. If something else changed the state during the load, or
            // the target is Loading itself, the state is left alone.
            GameManager.ChangeState( _sharedInfo.NextStateAfterLoad );
        }

        // Clearing this last reopens LoadLevel and LoadLevelByID for new requests.
        _isLoading = false;
    }

    /// <summary>
    /// Ignored while a transition runs. IdOfNextScene is left empty, so the player is not
    /// teleported after this kind of load. The audio info of both the current and target scene is
    /// captured now, before the active scene changes.
    /// </summary>
    public void LoadLevel( string lvl, bool loadingScreen, GameManager.States nextState, float fadeInTime, float fadeOutTime, System.Action actionAfterLoad, 
                           string conversation, Color color )
    {
        if ( _isLoading == true ) {
            return;
        }
        _isLoading = true;

        _sharedInfo = new SharedInfo {
            SceneName = lvl, 
            IdOfNextScene = string.Empty,
            FadeIn = fadeInTime,
            FadeOut = fadeOutTime,
            FadeColor = color,
            CharliePhrase = conversation,
            ActionAfterLoad = actionAfterLoad,
            NextStateAfterLoad = nextState,
            CurrentSceneAudioInfo = AudioManager.GetSceneAudioInfo( UnityEngine.SceneManagement.SceneManager.GetActiveScene().name ),
            NextSceneAudioInfo = AudioManager.GetSceneAudioInfo( lvl )
        };

        StartCoroutine( LoadLevel() );
    }

    /// <summary>
    /// Like LoadLevel, but the player is placed at the exit of the teleport or air duct whose
    /// originName equals idToGo, or else at a StartingPoint object. The state after loading is
    /// always Playing.
    /// </summary>
    public void LoadLevelByID( string idToGo, string lvl, bool loadingScreen, float fadeInTime, float fadeOutTime, System.Action actionAfterLoad,
                               string conversation, Color color )
    {
        if ( _isLoading == true ) {
            return;
        }
        _isLoading = true;

        _sharedInfo = new SharedInfo {
            SceneName = lvl,
            IdOfNextScene = idToGo,
            FadeIn = fadeInTime,
            FadeOut = fadeOutTime,
            FadeColor = color,
            CharliePhrase = conversation,
            ActionAfterLoad = actionAfterLoad,
            NextStateAfterLoad = GameManager.States.Playing,
            CurrentSceneAudioInfo = AudioManager.GetSceneAudioInfo( UnityEngine.SceneManagement.SceneManager.GetActiveScene().name ),
            NextSceneAudioInfo = AudioManager.GetSceneAudioInfo( lvl )
        };

        StartCoroutine( LoadLevel() );
    }

    public void FadeOut(float time, Color color, System.Action actionAfter )
    {
        StartCoroutine( FadeOutIEnumerator(time, color, actionAfter) );
    }

    public void FadeIn(float time, Color color, System.Action actionAfter)
    {
        StartCoroutine( FadeInIEnumerator(time, color, actionAfter) );
    }

    /// <summary>
    /// Covers the screen at once with the color at full alpha, with no animation.
    /// </summary>
    public void FadeNone(Color color)
    {
        _fadeImage.canvasRenderer.SetColor( color );
        _fadeImage.canvasRenderer.SetAlpha( 1 );
    }

    public void Blink(Color color, float time, int loops, float alpha = 1)
    {
        StartCoroutine( BlinkIEnumerator(color, time, loops, alpha) );
    }
    
    /// <summary>
    /// Shows the overlay immediately at the given color and alpha. After keepTime either the
    /// callback runs and the overlay stays as it is, or, with no callback, the overlay fades to
    /// transparent over fadeOutTime, ignoring Time.timeScale.
    /// </summary>
    public void PrintScreen( Color color, float keepTime, float fadeOutTime = 0, float alpha = 1, System.Action callback = null)
    {
        _fadeImage.canvasRenderer.SetColor( color );
        _fadeImage.canvasRenderer.SetAlpha( alpha );

        StartCoroutine(new WaitForSecondsWithAction(keepTime, () => {

            if ( callback != null ) {
                callback();
            } else {
                _fadeImage.CrossFadeAlpha(0, fadeOutTime, true);
            }
        }));
    }

    #endregion

    #region IEnumerators

    /// <summary>
    /// Sets isFading even when time is zero or less; in that case the overlay is not touched and
    /// actionAfter runs in the same frame. Otherwise the overlay restarts from transparent, and the
    /// loop polls until CrossFadeAlpha, running on scaled time, reaches alpha 1.
    /// </summary>
    public IEnumerator FadeInIEnumerator( float time, Color color, System.Action actionAfter = null)
    {
        GameManager.SceneController.isFading = true;

        if ( time > 0 ) {
            _fadeImage.canvasRenderer.SetColor( color );
            _fadeImage.canvasRenderer.SetAlpha( 0 );
            _fadeImage.CrossFadeAlpha(1, time, false);

            while( _fadeImage.canvasRenderer.GetColor().a < 1 )  {
                yield return null;
            }
        }

        if ( actionAfter != null ) {
            actionAfter();
        }
    }

    /// <summary>
    /// Counterpart to FadeInIEnumerator: it restarts the overlay from opaque, waits until it is
    /// fully transparent, then clears isFading. A time of zero or less skips the animation but
    /// still clears the flag and runs actionAfter.
    /// </summary>
    public IEnumerator FadeOutIEnumerator( float time, Color color, System.Action actionAfter = null )
    {
        if ( time > 0 ) {
            _fadeImage.canvasRenderer.SetColor( color );
            _fadeImage.canvasRenderer.SetAlpha( 1 );
            _fadeImage.CrossFadeAlpha(0, time, false);

            while( _fadeImage.canvasRenderer.GetColor().a > 0 )  {
                yield return null;
            }
        }

        GameManager.SceneController.isFading = false;

        if ( actionAfter != null ) 
            actionAfter();
    }

    /// <summary>
    /// Each loop spends time/2 rising to alpha and time/2 falling to 0, so time 0.4 with 3 loops
    /// flashes three times in about 1.2 s. With loops of 0 or less it only sets the color.
    /// </summary>
    public IEnumerator BlinkIEnumerator( Color color, float time, int loops, float alpha = 1 )
    {
        _fadeImage.canvasRenderer.SetColor( color );

        for (int loop = 0; loop < loops; loop++) {
            _fadeImage.CrossFadeAlpha(alpha, time/2, false);
            while ( _fadeImage.canvasRenderer.GetColor().a < alpha ) {
                yield return null;
            }
            _fadeImage.CrossFadeAlpha(0, time/2, false);
            while ( _fadeImage.canvasRenderer.GetColor().a > 0 ) {
                yield return null;
            }
        }
    }

    /// <summary>
    /// The fade-in is started without being waited on, so the audio changes and loading proceed
    /// while the overlay rises. The player is hidden only once the overlay is opaque.
    /// </summary>
    IEnumerator LoadLevel()
    {
        // Change State to Loading
        GameManager.ChangeState( GameManager.States.Loading );

        // Save Current Scene
        GameManager.SerializedManager.SaveScene_internal( UnityEngine.SceneManagement.SceneManager.GetActiveScene().name, FindObjectOfType<SceneInfo>() );

        // Matar todos los tweens
        DOTween.KillAll();
        
        // Start Fading with the callback to hide the player
        StartCoroutine( FadeInIEnumerator(_sharedInfo.FadeIn, _sharedInfo.FadeColor, () => { PlayerManager.SetActive(false); } ) );

        // Check Level Loading Mode
        if ( string.IsNullOrEmpty(_sharedInfo.CharliePhrase) == false &&
             DialogueLua.DoesVariableExist( _sharedInfo.CharliePhrase ) == false )
        {
            // Set Charlie Dialogue UI
            DialogueManager.Instance.GetComponent<DialogueSelector>().Select(DialogueSelector.DialogueUIType.Charlie);
            // This path is taken only for a non-empty phrase with no Dialogue System Lua variable
            // of that name; otherwise the direct path below runs. The cast expects the selected
            // Charlie UI to be a CSUICharlieDialogue, whose ambience clip is used next.
            var _charlieDialogue = DialogueManager.DialogueUI as CSUICharlieDialogue;

            // Start SnapImage after charlie fades in.
            AudioManager.Instance.SFXMixer.FindSnapshot("Dialogues").TransitionTo(0.1f);
            // Same clamp as in OnSceneLoadedCO but based on FadeIn: FadeIn 1 mutes over 2 s. The
            // coroutine waits for that mute before putting Charlie's ambience on, clearing the
            // music and returning to Default over 1 s.
            float minFadeMusicAmbient = Mathf.Clamp( _sharedInfo.FadeIn*2, 0.5f, 3f );
            yield return StartCoroutine( AudioManager.Instance.SnapshotInMusicAmbience("Mute All", minFadeMusicAmbient) );

            // Put Charlies ambient while we load level (We care about music, there is no more SFXs)
            AudioManager.Instance.ChangeAmbientClip( _charlieDialogue.charlieAmbience, 0, 1 );
            AudioManager.Instance.ChangeMusicClip( null, 0, 1 );
            yield return StartCoroutine( AudioManager.Instance.SnapshotInMusicAmbience("Default", 1f) );

            // Load Level With Async
            _async = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync( _sharedInfo.SceneName );
            // With activation held, the load stops at progress 0.9 and the old scene stays active.
            // Only the dialogue's OnClickAction lets it finish, which in turn fires sceneLoaded.
            _async.allowSceneActivation = false;

            // Esperar a que alguien meta algo por medio de charlies para empezar el nivel
            _charlieDialogue.OnClickAction = () => {
                if ( _async != null ) {
                    _async.allowSceneActivation = true;
                }
            };

            // START CHARLIES CONVERSATION
            DialogueManager.StartConversation( _sharedInfo.CharliePhrase );
        }
        else
        {
            // Snapshoot STR EN MUISICAAMBIENCE
            string snapshot = string.Empty;
            // Fades out only what is about to change. Same music and ambience keeps the current
            // scene's background snapshot, or Default if none is set. Same music with new ambience
            // mutes the ambience, new music with the same ambience mutes the music, and both new
            // mutes all. Missing audio data for either scene uses Default.
            if ( _sharedInfo.CurrentSceneAudioInfo == null || _sharedInfo.NextSceneAudioInfo == null ) {
                snapshot = "Default";
            }
            else if ( _sharedInfo.CurrentSceneAudioInfo.Music == _sharedInfo.NextSceneAudioInfo.Music ) {
                if ( _sharedInfo.CurrentSceneAudioInfo.Ambience == _sharedInfo.NextSceneAudioInfo.Ambience ) {
                    snapshot = (_sharedInfo.CurrentSceneAudioInfo.SnapshotBackground == null) ? "Default" : _sharedInfo.CurrentSceneAudioInfo.SnapshotBackground.name;
                }
                else {
                    snapshot = "Mute Ambience";
                }
            }
            else {
                if ( _sharedInfo.CurrentSceneAudioInfo.Ambience == _sharedInfo.NextSceneAudioInfo.Ambience ) 
                    snapshot = "Mute Music";
                else 
                    snapshot = "Mute All";
            }

            // Start SnapImage after charlie fades in.
            float minFadeMusicAmbient = Mathf.Clamp( _sharedInfo.FadeIn*2, 0.5f, 3f );
            // Waits for the snapshot blend before loading, so the audio has already settled when
            // the scene load starts.
            yield return StartCoroutine( AudioManager.Instance.SnapshotInMusicAmbience(snapshot, minFadeMusicAmbient) );

            // In case nothing is written let just load
            yield return StartCoroutine( LoadSceneAsyncDirectly(_sharedInfo.SceneName) );
        }
    }

    /// <summary>
    /// cicles counts the frames spent waiting. On the sixth frame of an unfinished load (value 5)
    /// the loading pyramid starts fading in over 1 s, so loads done within five frames never show
    /// it. The hide is started once the load is done.
    /// </summary>
    IEnumerator LoadSceneAsyncDirectly(string level)
    {
        // Load Level With Async
        var async = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync( level );

        int cicles = 0;
        while ( async.isDone == false )
        {
            switch(cicles++)
            {
                case 5:
                {
                    StartCoroutine( ShowLoadingPiramid(1f) );

                    break;
                }
            }
            
            yield return null;
        }

        StartCoroutine( HideLoadingPiramid(0.5f) );
    }

    /// <summary>
    /// Same frame-count rule as LoadSceneAsyncDirectly, but it polls the held operation in _async
    /// and stops at progress 0.9, where a load waiting for activation pauses.
    /// </summary>
    IEnumerator PiramidLogic()
    {
        // Loading del nivel
        int cicles = 0;
        while ( _async.progress < 0.9f )
        {
            switch(cicles++)
            {
                case 5:
                {
                    StartCoroutine( ShowLoadingPiramid(1f) );

                    break;
                }
            }
            
            yield return null;
        }

        StartCoroutine( HideLoadingPiramid(0.5f) );
    }

    /// <summary>
    /// Activates the pyramid and waits until its alpha reaches 1; callers start it without waiting,
    /// so loading continues meanwhile.
    /// </summary>
    IEnumerator ShowLoadingPiramid(float inTime)
    {
        loadingPiramid.gameObject.SetActive(true);
        loadingPiramid.CrossFadeAlpha(1, inTime, false);        
        while( loadingPiramid.canvasRenderer.GetAlpha() < 1 ) {
            yield return null;
        }
    }

    /// <summary>
    /// Fades over inTime and deactivates the object only once alpha reaches 0.
    /// </summary>
    IEnumerator HideLoadingPiramid(float inTime)
    {
        loadingPiramid.CrossFadeAlpha(0, inTime, false);        
        while( loadingPiramid.canvasRenderer.GetAlpha() > 0 ) {
            yield return null;
        }
        loadingPiramid.gameObject.SetActive(false);
    }

    #endregion
    #region Utils

    /// <summary>
    /// Search order: a TeleportObject, then an AirDuct, whose originName equals teleportName,
    /// taking the position of its child named "ExitPoint". Failing both, it uses an active
    /// GameObject named "StartingPoint". A null or empty name returns null without searching.
    /// </summary>
    TeleportData GetTeleportInformation( string teleportName ) 
    {
        if ( string.IsNullOrEmpty(teleportName) == false ) 
        {
            // Buscamos las teleportObject
            var teleports = (TeleportObject[])Resources.FindObjectsOfTypeAll( typeof(TeleportObject) );
            // Resources.FindObjectsOfTypeAll also returns inactive objects and loaded assets, not
            // only active scene objects, and the first match in its order wins.
            if ( teleports != null ) {
                foreach( var teleport in teleports ) {
                    if ( teleport.originName == teleportName ) {
                        return new TeleportData( teleport.transform.FindChild("ExitPoint").position, teleport.level, teleport.exitViewDirection );
                    }
                }
            }

            // SI NO LO HEMOS ENCONTRADO de primeras, buscamos los airDucts
            var ducts = (AirDuct[])Resources.FindObjectsOfTypeAll( typeof(AirDuct) );
            if ( ducts != null ) {
                foreach( var duct in ducts ) {
                    if ( duct.originName == teleportName ) {
                        return new TeleportData( duct.transform.FindChild("ExitPoint").position, duct.level, duct.exitViewDirection );
                    }
                }
            }
            

            // Si tampoco hemos encontrado el id de destino al que ir, buscamos el elemento de nombre "StartingPoint", que marca dond eempieza la partida
            var startingPoint = GameObject.Find("StartingPoint");
            if ( startingPoint != null )
            {
                var trans = startingPoint.transform;

                // StartingPoint's z rotation in degrees serves as the level, truncated to int, so
                // a z of 2 gives level 2; the facing is None.
                return new TeleportData(trans.position, (int)trans.eulerAngles.z, ViewingDirections.None);
            }
        }

        return null;
    }

    #endregion

    #endregion
}
