/*
 * Plays the configured movies when Execute runs. When they finish, it loads loadLevel with
 * withState, or stays in the current scene if loadLevel is empty.
 */
using UnityEngine;

public class PlayMovieOnState : BaseOnState {

    public CrossPlatformMovie[] moviesToPlay;
    [Header("After movies load")]
    public string loadLevel;
    public GameManager.States withState;

    protected override void Execute()
    {
        GameManager.SceneController.PlayMovies(moviesToPlay, OnFinish);
    }

    void OnFinish()
    {
        if (!string.IsNullOrEmpty(loadLevel))
            GameManager.SceneController.LoadLevel(loadLevel, false, withState);
    }
}
