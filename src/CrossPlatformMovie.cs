using UnityEngine;

[System.Serializable]
public class CrossPlatformMovie
{
	public MovieTexture movieTexture;
	public string streamingMovieName;

	/// <summary>
	/// The name of the movie for identification purposes
	/// </summary>
	public string Name
	{
		get
		{
			return movieTexture.name;
		}
	}
}
