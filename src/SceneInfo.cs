/*
 * Maps chapterNum to a chapter name. For example, 0 gives "Development" and 3 gives "_Chapter3",
 * and the 0 to 10 range matches the table's eleven entries.
 */
using UnityEngine;

public class SceneInfo : MonoBehaviour
{
	[Range(0,10)]
	public int chapterNum = 1;
	public static readonly string[] CHAPTERSNAME = {"Development","_Chapter1", "_Chapter2", "_Chapter3", "_Chapter4", "_Chapter5", "_Chapter6", "_Chapter7", "_Chapter8", "_Chapter9", "_Chapter10"};

	[HideInInspector]
	public string chapterName
	{
		get { return CHAPTERSNAME[chapterNum]; }
	}
	
}
