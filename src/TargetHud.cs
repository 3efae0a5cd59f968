/*
 * Places a marker over a radar target. Attaching links the target to this marker, parents it to
 * the target's sprite and centres it on the sprite's bounds, then shows it and plays Init.
 * SetAvailable and SetCurrent fire their trigger only when the animator isn't already in that
 * state, so repeated calls don't queue extra transitions.
 */
using CrossingSouls.Player;
using UnityEngine;

public class TargetHud : MonoBehaviour
{
    private Animator _animator;

    private void Awake()
    {
        _animator = GetComponent<Animator>();	
    }

	public void AttachToTarget(TargetRadar.Target target)
    {
        target.hud = this;
        // Parenting to the sprite transform makes the marker follow the target as it moves.
        target.hud.transform.SetParent(target.worldPosition.SpriteTransform);

		Vector3 newPos;
		Bounds bounds = target.worldPosition.SpriteRenderer.bounds;
		Vector3 centerPos = bounds.center;
		newPos = new Vector3(centerPos.x, target.worldPosition.SpriteRenderer.bounds.center.y, -5);
        target.hud.transform.position = newPos;

        gameObject.SetActive(true);
        _animator.Play("Init");
    }

    public void RemoveFromTarget(TargetRadar.Target target)
    {
        gameObject.SetActive(false);
        // Clearing the link lets the target take a different marker later.
        target.hud = null;
    }

    public void SetAvailable ()
    {
        if (!_animator.GetCurrentAnimatorStateInfo(0).IsName("Available"))
            _animator.SetTrigger("Available");
    }

    public void SetCurrent ()
    {
        if (!_animator.GetCurrentAnimatorStateInfo(0).IsName("Current"))
            _animator.SetTrigger("Current");
    }
}
