/*
 * Runs one overridable action at a chosen point in a Unity component's lifecycle or 2D physics
 * events. Each Unity message handler checks that the component is enabled and that onState names
 * that message, then calls Execute, which subclasses override. The collision and trigger handlers
 * first store their argument in _collision2D or _collider2D so Execute can read what was touched.
 * This class sets those fields only for the selected collision or trigger state, and they hold the
 * latest contact.
 */
using UnityEngine;

public class BaseOnState : MonoBehaviour
{
	public enum States {Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnCollisionEnter2D, OnCollisionStay2D, OnCollisionExit2D, OnTriggerEnter2D, OnTriggerStay2D, OnTriggerExit2D, OnDisable, OnDestroy}
	/// <summary>
	/// Set in the inspector. Only the message that matches this value reaches Execute, so one
	/// instance reacts to one kind of event.
	/// </summary>
	public States onState;

	protected Collision2D _collision2D;
	protected Collider2D _collider2D;

	/// <summary>
	/// Hook run by the selected message. It is empty here, so the base class on its own does
	/// nothing.
	/// </summary>
	protected virtual void Execute()
	{
		/* INHERIT */
	}

    // AWAKE
    private void Awake()
	{
        // Unity can call Awake on a disabled component, so this check makes a component disabled
        // in the scene skip Execute.
        if (enabled && onState == States.Awake)
		{
			Execute();
		}
	}

    // ON ENABLE
    private void OnEnable()
	{
        if (enabled && onState == States.OnEnable)
		{
			Execute();
		}
	}

    // START
    private void Start()
	{
        if (enabled && onState == States.Start)
		{
			Execute();
		}
	}

    // UPDATE
    private void Update()
	{
        if (enabled && onState == States.Update)
		{
			Execute();
		}
	}

    // FIXED UPDATE
    private void FixedUpdate()
	{
        if (enabled && onState == States.FixedUpdate)
		{
			Execute();
		}
	}

    // LATE UPDATE
    private void LateUpdate()
	{
        if (enabled && onState == States.LateUpdate)
		{
			Execute();
		}
	}

    // ON COLLISION ENTER 2D
    private void OnCollisionEnter2D(Collision2D other)
	{
        if (enabled && onState == States.OnCollisionEnter2D)
		{
			// The comparison only skips a redundant assignment. Either way the field holds this
			// contact before Execute reads it.
			if (_collision2D != other)
			{
				_collision2D = other;
			}
			Execute();
		}
	}

    // ON COLLISION STAY 2D
    private void OnCollisionStay2D(Collision2D other)
	{
        if (enabled && onState == States.OnCollisionStay2D)
		{
			if (_collision2D != other)
			{
				_collision2D = other;
			}
			Execute();
		}
	}

    // ON COLLISION EXIT 2D
    private void OnCollisionExit2D(Collision2D other)
	{
        if (enabled && onState == States.OnCollisionExit2D)
		{
			if (_collision2D != other)
			{
				_collision2D = other;
			}
			Execute();
		}
	}

    // ON TRIGER ENTER 2D
    private void OnTriggerEnter2D(Collider2D other)
	{
        if (enabled && onState == States.OnTriggerEnter2D)
		{
			// Same as the collision case: _collider2D becomes this trigger collider, which
			// subclasses such as the quest loader read in Execute.
			if (_collider2D != other)
			{
				_collider2D = other;
			}
			Execute();
		}
	}

    // ON TRIGER STAY 2D
    private void OnTriggerStay2D(Collider2D other)
	{
        if (enabled && onState == States.OnTriggerStay2D)
		{
			if (_collider2D != other)
			{
				_collider2D = other;
			}
			Execute();
		}
	}

    // ON TRIGER EXIT 2D
    private void OnTriggerExit2D(Collider2D other)
	{
        if (enabled && onState == States.OnTriggerExit2D)
		{
			if (_collider2D != other)
			{
				_collider2D = other;
			}
			Execute();
		}
	}

    // ON DISABLE
    private void OnDisable()
	{
        if (enabled && onState == States.OnDisable)
		{
			Execute();
		}
	}

    // ON DESTROY
    private void OnDestroy()
	{
        if (enabled && onState == States.OnDestroy)
		{
			Execute();
		}
	}
}
