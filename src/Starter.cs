/*
 * On Awake, passes its inspector settings to GameManager.Init, then destroys its own GameObject so
 * it never runs again.
 */
using UnityEngine;

public class Starter : MonoBehaviour
{
    public bool devMode;
    public GameManager.States initialState;
    public PlayerManagerConfig playerManagerConfig;
    // Use this for initialization
    private void Awake()
    {
        GameManager.Instance.Init(devMode, initialState, playerManagerConfig);
        Destroy(gameObject);
    }
}
