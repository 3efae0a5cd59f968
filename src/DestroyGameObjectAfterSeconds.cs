/*
 * Schedules its game object's destruction a set number of seconds after each enable, optionally
 * flashing the sprite and spawning pooled particles before a final countdown. Disabling cancels
 * the invoke and any running coroutines.
 */
using UnityEngine;

public class DestroyGameObjectAfterSeconds : MonoBehaviour {

    [SerializeField]
    private float seconds;
    [SerializeField]
    private float secondsToDestruction;
    [SerializeField]
    private bool flash;
    [SerializeField]
    private int flashTimes;
    [SerializeField]
    private GameObject destructionParticles;
    [SerializeField]
    private int level = 0;

    private void OnEnable()
    {
        Invoke("Destroy", seconds);
    }

    private void OnDisable()
    {
        CancelInvoke();
        StopAllCoroutines();
    }

    private void Destroy()
    {
        // With secondsToDestruction at zero, the flash and particles are skipped and only the
        // wait-and-destroy step runs.
        if (secondsToDestruction != 0)
        {
            if (flash)
            {
                SpriteRenderer spriteRenderer = GetComponentInChildren(typeof(SpriteRenderer)) as SpriteRenderer;
                Material material = spriteRenderer.material;
                StartCoroutine(Utils.FlashTimes(material, flashTimes));
            }

            if (destructionParticles != null)
                Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(destructionParticles, transform.position, level);
        }

        StartCoroutine(new WaitForSecondsWithAction(secondsToDestruction, delegate { Destroy(gameObject); }));
    }
}
