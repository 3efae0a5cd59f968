using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

//This class handles loadingmovies and loading levels
public class SceneController : MonoBehaviour 
{
    //Playmovie
    [SerializeField]
    private SceneLoader sceneLoader;
    [SerializeField]
    private MovieScreen movieScreen;

	// Cinematic bars
	[SerializeField]
	private CinematicBars cinematicsBars;

    public bool isFading;

    //LoadLevel

    /// <summary>
    /// Loads the level by name.
    /// </summary>
    /// <param name="lvl">Scene's name.</param>
    /// <param name="loadingScreen">If set to <c>true</c> use loading screen.</param>
    /// <param name="nextState">New game state to swithc after scene load.</param>
    /// <param name="fadeInTime">Fade in time. Use 0 if don't want to use fade.</param>
    /// <param name="fadeOutTime">Fade out time. Use 0 if don't want to use fade.</param>
    /// <param name="afterload">Action after loading.</param>
    /// <param name="conversation">Conversation's Lua name to initialize its runtime after loading.</param>
    /// <param name="color">Fade's color.</param>
    public void LoadLevel(
        string lvl,
        bool loadingScreen,
        GameManager.States nextState,
        float fadeInTime,
        float fadeOutTime,
        Action afterload,
        string conversation,
        Color color)
    {
        sceneLoader.LoadLevel(lvl, loadingScreen, nextState, fadeInTime, fadeOutTime, afterload, conversation, color);
    }

    /// <summary>
    /// Loads the level by name.
    /// </summary>
    /// <param name="lvl">Scene's name.</param>
    /// <param name="loadingScreen">If set to <c>true</c> use loading screen.</param>
    /// <param name="nextState">New game state to swithc after scene load.</param>
    /// <param name="fadeInTime">Fade in time. Use 0 if don't want to use fade.</param>
    /// <param name="fadeOutTime">Fade out time. Use 0 if don't want to use fade.</param>
    /// <param name="afterload">Action after loading.</param>
    /// <param name="conversation">Conversation's Lua name to initialize its runtime after loading.</param>
    public void LoadLevel(
        string lvl,
        bool loadingScreen,
        GameManager.States nextState,
        float fadeInTime = 1f,
        float fadeOutTime = 1f,
        Action afterload = null,
        string conversation = "")
    {
        sceneLoader.LoadLevel(lvl, loadingScreen, nextState, fadeInTime, fadeOutTime, afterload, conversation, Color.black);
    }

    /// <summary>
    /// Loads the level by ID.
    /// </summary>
    /// <param name="idToGo">ID of the exit's destination.</param>
    /// <param name="lvl">Scene's name.</param>
    /// <param name="loadingScreen">If set to <c>true</c> use loading screen.</param>
    /// <param name="fadeInTime">Fade in time. Use 0 if don't want to use fade.</param>
    /// <param name="fadeOutTime">Fade out time. Use 0 if don't want to use fade.</param>
    /// <param name="actionAfterLoad">Action after loading.</param>
    /// <param name="conversation">Conversation's Lua name to initialize its runtime after loading.</param>
    /// <param name="color">Fade's color.</param>
    public void LoadLevelByID(
        string idToGo,
        string lvl,
        bool loadingScreen,
        float fadeInTime,
        float fadeOutTime,
        Action actionAfterLoad,
        string conversation,
        Color color)
    {
        sceneLoader.LoadLevelByID(idToGo, lvl, loadingScreen, fadeInTime, fadeOutTime, actionAfterLoad, conversation, color);
    }

    /// <summary>
    /// Loads the level by ID.
    /// </summary>
    /// <param name="idToGo">ID of the exit's destination.</param>
    /// <param name="lvl">Scene's name.</param>
    /// <param name="loadingScreen">If set to <c>true</c> use loading screen.</param>
    /// <param name="fadeInTime">Fade in time. Use 0 if don't want to use fade.</param>
    /// <param name="fadeOutTime">Fade out time. Use 0 if don't want to use fade.</param>
    /// <param name="actionAfterLoad">Action after loading.</param>
    /// <param name="conversation">Conversation's Lua name to initialize its runtime after loading.</param>
    public void LoadLevelByID(
        string idToGo,
        string lvl,
        bool loadingScreen,
        float fadeInTime = 1f,
        float fadeOutTime = 1f,
        Action actionAfterLoad = null,
        string conversation = "")
    {
        sceneLoader.LoadLevelByID(idToGo, lvl, loadingScreen, fadeInTime, fadeOutTime, actionAfterLoad, conversation, Color.black);
    }

    /// <summary>
    /// Gets the canvas associated with the scene loader.
    /// </summary>
    /// <value>Scene loader's canvas.</value>
    public Canvas Canvas
    {
        get
        {
            return sceneLoader.Canvas;
        }
    }

    //FadeIn

    /// <summary>
    /// Fades in the current scene.
    /// </summary>
    /// <param name="time">Fade in time.</param>
    /// <param name="actionAfter">Action after fade.</param>
    public void FadeIn(float time, Action actionAfter)
    {
        sceneLoader.FadeIn(time, Color.black, actionAfter);
    }

    /// <summary>
    /// Fades in the current scene with the specified color.
    /// </summary>
    /// <param name="time">Fade in time.</param>
    /// <param name="color">Color of the fade.</param>
    /// <param name="actionAfter">Action after fade.</param>
    public void FadeIn(float time, Color color, Action actionAfter)
    {
        sceneLoader.FadeIn(time, color, actionAfter);
    }

    //FadeOut

    /// <summary>
    /// Fades out the current scene.
    /// </summary>
    /// <param name="time">Fade out time.</param>
    /// <param name="actionAfter">Action after fade.</param>
    public void FadeOut(float time, Action actionAfter = null)
    {
        sceneLoader.FadeOut(time, Color.black, actionAfter);
    }

    /// <summary>
    /// Fades out the current scene with the specified color.
    /// </summary>
    /// <param name="time">Fade out time.</param>
    /// <param name="color">Color of the fade.</param>
    /// <param name="actionAfter">Action after fade.</param>
    public void FadeOut(float time, Color color, Action actionAfter)
    {
        sceneLoader.FadeOut(time, color, actionAfter);
    }

    //FadeNone

    /// <summary>
    /// Clears the fade in the current scene.
    /// </summary>
    public void FadeNone()
    {
        sceneLoader.FadeNone(Color.black);
    }

    /// <summary>
    /// Clears the fade in the current scene with the specified color.
    /// </summary>
    /// <param name="color">Color of the fade.</param>
    public void FadeNone(Color color)
    {
        sceneLoader.FadeNone(color);
    }

    //FadeIn IEnumerator


    /// <summary>
    /// Fades in the current scene using a coroutine.
    /// </summary>
    /// <param name="time">Fade in time.</param>
    /// <param name="actionAfter">Action after fade.</param>
    /// <returns></returns>
    public IEnumerator FadeInIEnumerator(float time, Action actionAfter = null)
    {
        yield return StartCoroutine(sceneLoader.FadeInIEnumerator(time, Color.black, actionAfter));
    }

    /// <summary>
    /// Fades in the current scene with the specified color using a coroutine.
    /// </summary>
    /// <param name="time">Fade in time.</param>
    /// <param name="color">Color of the fade.</param>
    /// <param name="actionAfter">Action after fade.</param>
    /// <returns></returns>
    public IEnumerator FadeInIEnumerator(float time, Color color, Action actionAfter)
    {
        yield return StartCoroutine(sceneLoader.FadeInIEnumerator(time, color, actionAfter));
    }

    //FadeOut IEnumerator


    /// <summary>
    /// Fades out the current scene with a coroutine.
    /// </summary>
    /// <param name="time">Fade out time.</param>
    /// <param name="actionAfter">Action after fade.</param>
    /// <returns></returns>
    public IEnumerator FadeOutIEnumerator(float time, Action actionAfter)
    {
        yield return StartCoroutine(sceneLoader.FadeOutIEnumerator(time, Color.black, actionAfter));
    }

    public IEnumerator FadeOutIEnumerator(float time, Color color, Action actionAfter)
    {
        yield return StartCoroutine(sceneLoader.FadeOutIEnumerator(time, color, actionAfter));
    }

    #region Blink
    /// <summary>
    /// Blink the scene multiple times.
    /// </summary>
    /// <param name="color">Color of the fade.</param>
    /// <param name="time">Blinking time.</param>
    /// <param name="loops">Loops.</param>
    /// <param name="alpha">Alpha.</param>
    public void Blink(Color color, float time, int loops = 1, float alpha = 1)
    {
        sceneLoader.Blink(color, time, loops, alpha);
    }
    #endregion

    #region PrintScreen
    public void PrintScreen(Color color, float keepTime, float fadeOutTime = 0, float alpha = 1, Action callback = null)
    {
        sceneLoader.PrintScreen(color, keepTime, fadeOutTime, alpha, callback);
    }
    #endregion

    #region PlayMovie
    public void PlayMovies(CrossPlatformMovie movie, UnityEngine.Events.UnityAction actionAfterMovie = null)
    {
        movieScreen.PlayMovies(movie, actionAfterMovie);
    }

    public void PlayMovies(CrossPlatformMovie[] movies, UnityEngine.Events.UnityAction actionAfterMovie = null)
    {
        movieScreen.PlayMovies(movies, actionAfterMovie);
    }
    #endregion


    public CinematicBars CinematicsBars
    {
        get
        {
            return cinematicsBars;
        }
    }
}
