/*
 * Binds the canvas to the camera tagged UICamera and scales it so that 270 reference pixels fill
 * the screen height. The work is redone on enable, after every scene load and whenever
 * AspectUtility reports a change in the safe-area ratio. ExecuteInEditMode makes it run in the
 * editor as well.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

[ExecuteInEditMode]
[RequireComponent(typeof(CanvasScaler))]
[RequireComponent(typeof(Canvas))]
public class UIScaler : MonoBehaviour
{
    CanvasScaler _canvasScaler;
    Canvas _canvas;
    private Camera _UICamera;

    void Awake()
    {
        _canvas = GetComponent(typeof(Canvas)) as Canvas;
        _canvasScaler = GetComponent(typeof(CanvasScaler)) as CanvasScaler;
    }

    private void OnEnable()
    {
        UpdateScaleFactor();

        AspectUtility.SafeAreaRatioChangedEvent += OnSafeAreaRatioChanged;
        // Removing before adding keeps the scene-load handler registered only once.
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void OnDisable()
    {
        AspectUtility.SafeAreaRatioChangedEvent -= OnSafeAreaRatioChanged;
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }


    private void UpdateScaleFactor()
    {
        // An object tagged UICamera that has a Camera is required; without it this line throws.
        _UICamera = GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>();

        _canvas.worldCamera = _UICamera;
        // For example, a screenHeight of 1080 gives a factor of 4, and 720 gives about 2.67.
        _canvasScaler.scaleFactor = AspectUtility.screenHeight / 270f;
    }

    private void OnSafeAreaRatioChanged()
    {
        UpdateScaleFactor();
        Debug.LogFormat("{0}: OnSafeAreaRatioChanged. new scaleFactor = {1}", name, _canvasScaler.scaleFactor);
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode loadMode)
    {
        UpdateScaleFactor();
    }
}
