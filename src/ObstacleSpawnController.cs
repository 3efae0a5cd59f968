/*
 * Spawns race obstacles and scenery at fixed spawn transforms. Most methods take an instance from
 * the PrefabPoolingManager singleton. The long canyon, its shadow, the train tracks and the final
 * canyon are created with Instantiate, and their references are kept so later calls can destroy or
 * check them. The races manager calls FinalCanyon and TracksCalling after the second stage, and
 * FinalTrainTracks at the end of the race.
 */
using UnityEngine;
 
public class ObstacleSpawnController : MonoBehaviour
{
    public Transform middle;
    public Transform rightMiddle;
    public Transform leftMiddle;
    public Transform rightCorner;
    public Transform leftCorner;
    public Transform canyonSpawn;
    public Transform signalSpawn;
    public Transform canyonSpawntop;
    public Transform canyonSpawnLong;
    public Transform tracksMiddle;
    public Transform finalTracks;
    public GameObject longCanyon;
    public GameObject subCanyon;
    public GameObject finalCanyon;
    public GameObject trainTracks;
    public GameObject shortenedSubCanyon;
    public GameObject finalTrainTracks;
    public GameObject canyonShadow;
    public GameObject[] obstacles;
    public GameObject canyonRightWide;
    public GameObject canyonLeftWide;
    public GameObject canyonRightNarrow;
    public GameObject canyonLeftNarrow;
    public GameObject canyonBridge;
    public GameObject canyon1m;
    public GameObject canyon2m;
    public GameObject canyon3m; 
    public GameObject deadEnd1m;
    public GameObject deadEnd2m;
    public GameObject deadEnd3m;
    public GameObject nascarDriver;
    /// <summary>
    /// References to the instantiated (not pooled) objects. Each spawn call overwrites its
    /// reference, so only the latest clone can be destroyed or checked.
    /// </summary>
    private GameObject _longCanyonClone;
    private GameObject _canyonShadowClone;
    private GameObject _trainTracksClone;
    private GameObject _finalTracks;
    private GameObject _finalCanyon;

    /// <summary>
    /// Random.Range with int bounds excludes the maximum, so any index from 0 to Length-1 can come
    /// up. An empty obstacles array makes Range return 0, and the indexing then throws. The same
    /// pattern applies to the four methods that follow.
    /// </summary>
    public void Middle() {Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(obstacles[UnityEngine.Random.Range(0, obstacles.Length)], middle.position, 0);}

    public void RightMiddle() {Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(obstacles[UnityEngine.Random.Range(0, obstacles.Length)], rightMiddle.position, 0);}

    public void LeftMiddle() {Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(obstacles[UnityEngine.Random.Range(0, obstacles.Length)], leftMiddle.position, 0);}

    public void LeftCorner() {Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(obstacles[UnityEngine.Random.Range(0, obstacles.Length)], leftCorner.position, 0);}

    public void RightCorner() {Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(obstacles[UnityEngine.Random.Range(0, obstacles.Length)], rightCorner.position, 0);}

    /// <summary>
    /// The long canyon is kept in _longCanyonClone so DestroyCanyon can remove it.
    /// </summary>
    public void CanyonCalling()     {_longCanyonClone = Instantiate(longCanyon, canyonSpawnLong.position, canyonSpawnLong.rotation);}

    public void SubCanyonCalling()  {Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(subCanyon, canyonSpawn.position, 0);}
	
    /// <summary>
    /// These four side-canyon spawns stop once FinalCanyon has stored an instance. Unity's
    /// object-to-bool conversion also treats a destroyed object as false, so spawning would resume
    /// if that instance were destroyed.
    /// </summary>
    public void CanyonRightWide() {if (!_finalCanyon){Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(canyonRightWide, canyonSpawntop.position, 0);}}

    public void CanyonLeftWide()  {if (!_finalCanyon){Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(canyonLeftWide, canyonSpawntop.position, 0);}}

    public void CanyonRightNarrow() {if (!_finalCanyon){Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(canyonRightNarrow, canyonSpawntop.position, 0);}}

    public void CanyonLeftNarrow() {if (!_finalCanyon){Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(canyonLeftNarrow, canyonSpawntop.position, 0);}}

    public void CanyonBridge() {Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(canyonBridge, middle.position, 0);}

    public void ShortenedSubCanyon() {Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(shortenedSubCanyon, canyonSpawn.position, 0);}
    
    /// <summary>
    /// Position comes from canyonSpawntop but rotation from canyonSpawn. Storing the result is what
    /// switches off the side-canyon spawns above.
    /// </summary>
    public void FinalCanyon() {_finalCanyon = Instantiate(finalCanyon, canyonSpawntop.position, canyonSpawn.rotation);}

    /// <summary>
    /// Kept so DestroyTrainTracks can remove it. Calling this twice leaves the first instance
    /// without a reference.
    /// </summary>
    public void TracksCalling()     {_trainTracksClone = Instantiate(trainTracks, canyonSpawn.position, canyonSpawn.rotation);}
	
    public void CanyonShadow()      {_canyonShadowClone = Instantiate(canyonShadow, canyonSpawnLong.position, transform.rotation);}
	
    /// <summary>
    /// The signal and dead-end prefabs all spawn from the pool at signalSpawn.
    /// </summary>
    public void sCanyon1m()         {Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(canyon1m, signalSpawn.position, 0);}

    public void sCanyon2m()         {Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(canyon2m, signalSpawn.position, 0);}

    public void sCanyon3m()         {Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(canyon3m, signalSpawn.position, 0);}

    public void sDeadEnd1()         {Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(deadEnd1m, signalSpawn.position, 0);}

    public void sDeadEnd2()         {Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(deadEnd2m, signalSpawn.position, 0);}

    public void sDeadEnd3()         {Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(deadEnd3m, signalSpawn.position, 0);}    
	
    /// <summary>
    /// Instantiated with this object's rotation and not stored, so nothing here removes it later.
    /// </summary>
    public void NascarDriver()      {Instantiate(nascarDriver, middle.position, transform.rotation);}

    public void DestroyTrainTracks()                                                                                                                              {Destroy(_trainTracksClone);}

    /// <summary>
    /// Removes the last long canyon and the last shadow together, even though CanyonCalling and
    /// CanyonShadow create them separately.
    /// </summary>
    public void DestroyCanyon() {Destroy(_longCanyonClone); Destroy(_canyonShadowClone);}

    /// <summary>
    /// The final tracks are placed at finalTracks with canyonSpawn's rotation, and no reference is
    /// kept.
    /// </summary>
    public void FinalTrainTracks()                                                                                                                             {Instantiate(finalTrainTracks, finalTracks.position, canyonSpawn.rotation);}
}
