/*
 * Plays a pooled destroy effect for a projectile. Instantiate fetches an instance from the pool,
 * sets its level and shadow size, and calls Show. Show shakes the camera, vibrates the controller,
 * plays the clip and schedules DisablePrefab. After disableAfterTime seconds, the instance leaves
 * a pooled decal if one is set and deactivates itself, so the pool can reuse it.
 */
using UnityEngine;
using CrossingSouls;
using Com.LuisPedroFonseca.ProCamera2D;

public class ProjectileDestroyParticles : MonoBehaviour {

    [Header("VFX")]
    [SerializeField]
    ShakePreset shakeCameraPreset;    
    [SerializeField]
    VibrationPreset vibrationPreset;

    [Header("SFX")]
    [SerializeField]
    AudioClip audioClip;

    [Header("OnDestroy")]
    [SerializeField]
    GameObject decalLeft;

    [Header("Setup")]
    [SerializeField]
    float disableAfterTime =1;

    //Cached components
    ObjectWorldPosition _objectWorldPosition;    
    AudioSource _audioSource;

    // Use this for initialization
    void Awake () {
        _objectWorldPosition = GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
        _audioSource = GetComponentInChildren(typeof(AudioSource)) as AudioSource;
        if(decalLeft != null) {
            // A pool of two decals is requested in each effect instance's Awake.
            PrefabPoolingManager.Instance.CreatePool(decalLeft, 2);
        }
    }
	
	void Start () {
        
	}    

	void Update () {

	}

    void OnDisable()
    {
        // Cancels a pending DisablePrefab if the object is disabled early, and resets the sprite
        // height before the next reuse.
        CancelInvoke();
        _objectWorldPosition.SpriteHeight = 0;
    }

    void DisablePrefab()
    {
        if(decalLeft!=null)
            PrefabPoolingManager.Instance.GetPooledPrefab(decalLeft, _objectWorldPosition.CurrentPosition, _objectWorldPosition.ShadowLevel);
        this.gameObject.SetActive(false);
        
    }

    public void Show()
    {               
        if(shakeCameraPreset != null)
            GameManager.CSCamera.Shake(shakeCameraPreset);
        GameManager.InputDeviceController.Vibrate(vibrationPreset);
        if (_audioSource != null && audioClip != null)
        {
            _audioSource.clip = audioClip;
            _audioSource.Play();
        }
        // Calling Show again restarts the countdown instead of queuing a second disable.
        CancelInvoke();
        Invoke("DisablePrefab", disableAfterTime);
    }

    public static ProjectileDestroyParticles Instantiate(GameObject prefab, Vector3 position, float shadowOffset, int level)
    {
        var prefabSpriteDesapear = PrefabPoolingManager.Instance.GetPooledPrefab(prefab, position, level).GetComponent<ProjectileDestroyParticles>();
        // These fields are set before Show, and the decal later reads ShadowLevel when
        // DisablePrefab runs.
        prefabSpriteDesapear._objectWorldPosition.CurrentLevel = level;
        prefabSpriteDesapear._objectWorldPosition.ShadowLevel = level;
        prefabSpriteDesapear._objectWorldPosition.EntitySize = shadowOffset;
        prefabSpriteDesapear.Show();
        return prefabSpriteDesapear;
    }
}
