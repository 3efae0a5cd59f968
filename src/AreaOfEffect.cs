/*
 * Base for timed effect areas. While the game is Playing, Update counts time and fires the
 * Disappear trigger once effectTime is reached. LateUpdate deactivates the object when the
 * Disappearing state finishes on layer 0. Subclasses react to 2D trigger contact.
 */
using UnityEngine;

public abstract class AreaOfEffect : MonoBehaviour
{
    #region Inspector

    [Header("Setup")]
    [SerializeField]
    protected float effectTime;

    [SerializeField]
    protected string ignoreTags;

    #endregion

    #region Protected vars

    protected Animator _animator;
    protected CrossingSouls.Player.RealmPlayer _player;
    protected float _timer;

    #endregion

    protected virtual void Awake()
    {
        _animator = GetComponent(typeof(Animator)) as Animator;
    }

    protected virtual void OnEnable()
    {
        // Resetting here rather than in Awake lets a re-enabled object run its full effectTime
        // again and forget any player cached on an earlier activation.
        _timer = 0f;
        _player = null;
    }

    protected virtual void Start()
    {
    }

    protected virtual void Update()
    {
        if (GameManager.State == GameManager.States.Playing)
        {
            _timer += Time.deltaTime;

            if (_timer >= effectTime)
            {
                // The trigger is set again on every Playing frame after the threshold, not just
                // once.
                _animator.SetTrigger("Disappear");
            }
        }
    }

    protected virtual void LateUpdate()
    {
        if (GameManager.State == GameManager.States.Playing)
        {
            AnimatorStateInfo stateInfo = _animator.GetCurrentAnimatorStateInfo(0);

            if (stateInfo.IsName("Disappearing"))
            {
                if (_animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
                {
                    gameObject.SetActive(false);
                }
            }
        }
    }

    protected virtual void OnDisable()
    {
    }

    protected abstract void OnTriggerEnter2D(Collider2D other);

    protected abstract void OnTriggerStay2D(Collider2D other);

    protected abstract void OnTriggerExit2D(Collider2D other);
}
