/*
 * Plays a series of movies on a UI image one after another, with optional subtitles, then runs a
 * completion action. PlayMovies fills a stack in play order and calls PlayMovie, which mutes the
 * mixers, activates the object, pops the next movie, loads its subtitle file for the current
 * language and starts the player coroutine. Update polls the player each frame: while it plays,
 * the subtitle advances, and once it stops, the next movie starts or the screen tears down,
 * restores the scene's audio snapshots and runs the action.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using CrossingSouls.Audio;


public class MovieScreen : MonoBehaviour
{
	private CrossPlatformMovie _currentMovie;
	private AudioSource _audioSource;
	/// <summary>
	/// Used as a queue: callers push in reverse so that Pop yields the movies in their given order.
	/// </summary>
	private Stack<CrossPlatformMovie> _moviesQueue = new Stack<CrossPlatformMovie>();
	/// <summary>
	/// Guards teardown so it runs once per batch; PlayMovie resets it to false.
	/// </summary>
	private bool _executingAction;
	private UnityEngine.Events.UnityAction _action;
	private Subtitle _subtitle;

	public Text subtitleText;
	public RawImage videoImage;

	private CrossPlatformMoviePlayer _crossPlatMoviePlayer;

	void Awake()
	{
		_audioSource = this.GetComponent (typeof(AudioSource)) as AudioSource;
		_crossPlatMoviePlayer = this.GetComponent (typeof(CrossPlatformMoviePlayer)) as CrossPlatformMoviePlayer;
	}

	// Update is called once per frame
	void Update()
	{
		if (_currentMovie != null)
		{
			if (!_crossPlatMoviePlayer.IsMoviePlaying())
			{
				if (_moviesQueue.Count > 0)
				{
					PlayMovie ();
				}
				else
				{
					UnityEngine.Events.UnityAction action = null;
					// The action is copied to a local before _action is cleared, so an action that
					// starts new movies is not wiped by this teardown.
					if (!_executingAction)
					{
						_executingAction = true;

						action = _action;

						_crossPlatMoviePlayer.Stop ();
						_currentMovie = null;


						_audioSource.Stop ();
						_audioSource.clip = null;
						_action = null;
						_subtitle = null;

						subtitleText.enabled = false;

						// Deactivating the object stops Update until PlayMovie activates it again.
						this.gameObject.SetActive (false);
					}

					//Zelda Hack
					SceneAudioInfo info = AudioManager.GetSceneAudioInfo(SceneManager.GetActiveScene().name);

					if (info != null)
					{
						(info.SnapshotBackground ? info.SnapshotBackground : AudioManager.Instance.MusicAmbienceMixer.FindSnapshot(AudioManager.MUSICAMBIENCE_DEFAULT)).TransitionTo(Mathf.Abs(1));
						(info.SnapshotSFX ? info.SnapshotSFX : AudioManager.Instance.SFXMixer.FindSnapshot(AudioManager.SFX_DEFAULT)).TransitionTo(Mathf.Abs(1));
					}

					if (action != null)
						action ();
				}

			}
			else if (_subtitle != null)
			{
				// The subtitle clock advances only while the player reports the movie as playing.
				_subtitle.Update (Time.deltaTime, ref subtitleText);
			}
		}
	}

	public void PlayMovies(CrossPlatformMovie movie, UnityEngine.Events.UnityAction actionAfterMovie = null)
	{
		// A null movie plays nothing and runs the action at once.
		if (movie == null)
		{
			if (actionAfterMovie != null)
				actionAfterMovie ();
		}
		else
		{
			_moviesQueue.Clear ();

			_moviesQueue.Push (movie);

			_action = actionAfterMovie;

			PlayMovie ();
		}
	}

	public void PlayMovies(CrossPlatformMovie[] movies, UnityEngine.Events.UnityAction actionAfterMovie = null)
	{
		if (movies == null || (movies != null && movies.Length == 0))
		{
			if (actionAfterMovie != null)
				actionAfterMovie ();
			return;
		}

		_moviesQueue.Clear ();

		// Example: [A, B, C] is pushed as C, B, A, so Pop returns A first.
		for (int i = movies.Length - 1; i >= 0; i--)
		{
			_moviesQueue.Push (movies [i]);
		}
			
		_action = actionAfterMovie;

		if (_moviesQueue.Count > 0)
		{
			PlayMovie ();
		}
		else
		{
			if (_action != null)
				_action ();
		}
	}


	private void PlayMovie()
	{
		//Zelda Hack
        AudioManager.Instance.MusicAmbienceMixer.FindSnapshot("Mute All").TransitionTo(1f);
        AudioManager.Instance.SFXMixer.FindSnapshot("Mute").TransitionTo(1f);


        this.gameObject.SetActive (true);

		_currentMovie = _moviesQueue.Pop ();
		_subtitle = null;
		subtitleText.text = string.Empty;

		// A movie with no name gets no subtitles; the error is logged and playback still starts.
		if (!string.IsNullOrEmpty(_currentMovie.Name))
		{
			// The subtitle path joins the movie name and the language setting; if no such file
			// exists, _subtitle stays null and no text is shown.
			var text = Resources.Load<TextAsset>("Videos/Subtitles/" + _currentMovie.Name + "_" + GameManager.SettingsController.Language);
			if (text != null)
			{
				_subtitle = new Subtitle (text.text);
				subtitleText.enabled = true;
				subtitleText.text = string.Empty;
			}
		}
		else
		{
			Debug.LogError ("MovieScreen::PlayMovie:: Movie Info Missing for scene: " + SceneManager.GetActiveScene().name);
		}


		StartCoroutine(_crossPlatMoviePlayer.Play(_currentMovie, _audioSource, videoImage));

		// Clearing the flag lets the next end of playback run teardown again.
		_executingAction = false;
	}

	#region subtitle
	/// <summary>
	/// Class that controls every node of the subtitle file and its vibility time
	/// </summary>
	public class Subtitle
	{
		/// <summary>
		/// Class representing a subtitle node with its info and state
		/// </summary>
		public class SubtitleNode
		{
			public int ID;
			public float startTime;
			public float endTime;
			public string text;
			public bool IsVisible { get; set; }


			/// <summary>
			/// Initializes a new instance of the <see cref="T:MovieScreen.Subtitle+SubtitleNode"/> class with a subtitle node string
			/// </summary>
			/// <param name="node">Subtitle node string</param>
			public SubtitleNode(string node)
			{
				IsVisible = false;
				string[] lines = node.Split(new string[] { "\r\n", "\n" }, System.StringSplitOptions.RemoveEmptyEntries);
				int.TryParse(lines[0], out ID);
				string[] timeString = lines[1].Split(new string[]{" --> "}, System.StringSplitOptions.RemoveEmptyEntries );
                // Commas become dots so TimeSpan can parse the milliseconds: 00:00:01,500 becomes
                // 00:00:01.500, giving 1.5 seconds. A failed parse leaves zero.
                string startString = timeString[0].Replace(',', '.');
				System.TimeSpan start;
                System.TimeSpan.TryParse(startString, out start);
				startTime = (float)start.TotalSeconds;
                string endString = timeString[1].Replace(',', '.');
				System.TimeSpan end;
                System.TimeSpan.TryParse(endString, out end);
				endTime = (float)end.TotalSeconds;
				text = string.Empty;
				for (int i = 2; i < lines.Length; i++)
				{
					text += lines[i] + "\n";
				}
				text = text.TrimEnd('\n');
			}

		}

		private SubtitleNode[] nodes;
		private int _index;
		private float _timer;
		public SubtitleNode Current
		{
			get { return nodes[_index]; }
		}

		/// <summary>
		/// Increases the index to the next node
		/// </summary>
		void MoveNext()
		{
			// Clamping keeps the index on the last node once the end is reached, so Current never
			// runs past the array.
			_index = Mathf.Clamp(_index + 1, 0, nodes.Length -1);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="T:MovieScreen.Subtitle"/> class given its text file string
		/// </summary>
		/// <param name="text">Full text string</param>
		public Subtitle(string text)
		{
			_timer = 0;
			_index = 0;
			string subtitleNodeSeperator = "\n\n";
			// Line endings are normalized first, so blocks split on one blank line whatever the
			// file uses.
			var splittedNodes = text.Replace("\r\n", "\n").Split(new string[]{ subtitleNodeSeperator }, System.StringSplitOptions.RemoveEmptyEntries);
			nodes = new SubtitleNode[splittedNodes.Length];
			for (int i = 0; i < splittedNodes.Length; i++)
			{
				nodes[i] = new SubtitleNode(splittedNodes[i]);
			}
		}

		/// <summary>
		/// Updates the subtitle element with text.
		/// </summary>
		/// <param name="deltaTime">Delta time.</param>
		/// <param name="subtitle">Reference to text element.</param>
		public void Update(float deltaTime, ref Text subtitle)
		{
			_timer += deltaTime;
			// Example: for a node from 1.5 to 3.0 s, the text shows once the timer reaches 1.5.
			// When the timer passes 3.0, the text clears and the next node becomes current.
			// IsVisible keeps the text from being reassigned every frame.
			if (!Current.IsVisible && Current.startTime <= _timer && Current.endTime >= _timer)
			{
				subtitle.text = Current.text;
				Current.IsVisible = true;
			}
			else if (Current.endTime <= _timer)
			{
				subtitle.text = string.Empty;
				Current.IsVisible = false;
				MoveNext();
			}
		}
		#endregion
	}

}
