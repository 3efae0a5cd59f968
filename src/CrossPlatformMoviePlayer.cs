/*
 * Plays a CrossPlatformMovie's MovieTexture on either a UI RawImage or a scene Renderer through
 * one material, and routes the movie's audio clip through a caller-supplied AudioSource. Play
 * stores the movie and the audio source. Stop, GetDuration and Update rely on these stored values,
 * so Stop and GetDuration need a Play before them. Elapsed time comes from Update adding frame
 * time while the texture reports playing, and Stop resets it to zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CrossPlatformMoviePlayer : MonoBehaviour {
    public Material movieTextureMaterial;
    public Material PS4Material;

    public string streamingAssetsSubPath;
    public string streamingVideoFormat;

    private AudioSource m_audioSource;

    private CrossPlatformMovie m_currentMovie;
    private float m_currentMovieTime;

    public Material GetMaterial() {
        return movieTextureMaterial;
    }

    /// <summary>
    /// The path is plain concatenation, so the sub path needs its own leading separator and the
    /// format needs its dot. For example, "/Videos", "Intro" and ".mp4" give the streaming assets
    /// path followed by "/Videos/Intro.mp4".
    /// </summary>
    public string GetMoviePath(string movieName) {
        return Application.streamingAssetsPath +
               streamingAssetsSubPath + "/" +
               movieName + streamingVideoFormat;
    }


    /// <summary>
    /// Finishes in its first step. The inspector material is assigned directly, so setting its
    /// mainTexture changes it for everything else that uses it.
    /// </summary>
    public IEnumerator Play(CrossPlatformMovie currentMovie, AudioSource audioSource, RawImage renderImage) {
        Material mat = GetMaterial();

        mat.mainTexture = currentMovie.movieTexture;
        renderImage.material = mat;
        m_currentMovie = currentMovie;
        m_audioSource = audioSource;

        // Stopping before the clip is swapped keeps the previous movie's audio from running on.
        m_audioSource.Stop();
        m_audioSource.clip = currentMovie.movieTexture.audioClip;
        currentMovie.movieTexture.Play();

        m_audioSource.Play();
        yield break;
    }

    public IEnumerator Play(CrossPlatformMovie currentMovie, AudioSource audioSource, Renderer vidRenderer) {
        Material mat = GetMaterial();


        vidRenderer.material = mat;
        vidRenderer.material.mainTexture = currentMovie.movieTexture;

        m_currentMovie = currentMovie;
        m_audioSource = audioSource;

        m_audioSource.Stop();
        m_audioSource.clip = currentMovie.movieTexture.audioClip;
        MovieTexture tmpMovie = (MovieTexture)vidRenderer.material.mainTexture;
        tmpMovie.Play();
        currentMovie.movieTexture.Play();

        m_audioSource.Play();
        yield break;
    }

    /// <summary>
    /// m_currentMovie is null after a previous Stop or before any Play, so calling this then
    /// throws.
    /// </summary>
    public void Stop() {
        m_currentMovie.movieTexture.Stop();
        m_audioSource.Stop();

        m_currentMovie = null;
        m_currentMovieTime = 0;
    }

    public float GetDuration() {
        return m_currentMovie.movieTexture.duration;
    }

    public float GetCurrentTime() {
        return m_currentMovieTime;
    }

    /// <summary>
    /// The clock advances only while the texture is playing, so paused time never counts toward
    /// GetCurrentTime.
    /// </summary>
    public void Update() {
        if (IsMoviePlaying()) {
            m_currentMovieTime += Time.deltaTime;
        }
    }

    public bool IsMoviePlaying() {
        return m_currentMovie != null && m_currentMovie.movieTexture != null && m_currentMovie.movieTexture.isPlaying;
    }
}
