// Stand-in for the InControl add-on: InControlInputModule, the UI input module fed by InControl actions.
using UnityEngine;
using UnityEngine.EventSystems;

namespace InControl
{
	// Each Process sends move, submit and cancel to EventSystem.current's selected object through ExecuteEvents.
	// Move comes from MoveAction (or, when none is set, the active device's left stick and d-pad): one move when
	// pushed past analogMoveThreshold or turned to another direction, then repeats after moveRepeatFirstDuration
	// and every moveRepeatDelayDuration (unscaled time). Submit and cancel come from SubmitAction and CancelAction
	// (or the active device's submitButton and cancelButton). allowMouseInput and focusOnMouseHover are kept:
	// the engine stand-in casts no pointer rays, so the mouse sends nothing here.
	public class InControlInputModule : BaseInputModule
	{
		public InputControlType submitButton = InputControlType.Action1;
		public InputControlType cancelButton = InputControlType.Action2;
		public float analogMoveThreshold = 0.5f;
		public float moveRepeatFirstDuration = 0.8f;
		public float moveRepeatDelayDuration = 0.1f;
		public bool allowMouseInput = true;
		public bool focusOnMouseHover = false;

		public PlayerTwoAxisAction MoveAction { get; set; }
		public PlayerAction SubmitAction { get; set; }
		public PlayerAction CancelAction { get; set; }

		bool moving;
		Vector2 lastMoveDirection;
		float nextMoveRepeatTime;

		bool SubmitWasPressed
		{
			get { return SubmitAction != null ? SubmitAction.WasPressed : InputManager.ActiveDevice.GetControl( submitButton ).WasPressed; }
		}

		bool CancelWasPressed
		{
			get { return CancelAction != null ? CancelAction.WasPressed : InputManager.ActiveDevice.GetControl( cancelButton ).WasPressed; }
		}

		Vector2 MoveVector
		{
			get
			{
				if (MoveAction != null)
				{
					return MoveAction.Value;
				}
				var device = InputManager.ActiveDevice;
				var x = Mathf.Clamp( device.LeftStick.X + device.DPad.X, -1.0f, 1.0f );
				var y = Mathf.Clamp( device.LeftStick.Y + device.DPad.Y, -1.0f, 1.0f );
				return new Vector2( x, y );
			}
		}

		// Becoming the event system's module keeps its selection, or selects its first selected object.
		public override void ActivateModule()
		{
			base.ActivateModule();
			moving = false;
			var eventSystem = EventSystem.current;
			if (eventSystem != null && eventSystem.currentSelectedGameObject == null)
			{
				eventSystem.SetSelectedGameObject( eventSystem.firstSelectedGameObject, GetBaseEventData() );
			}
		}

		public override void Process()
		{
			var eventSystem = EventSystem.current;
			var selected = eventSystem != null ? eventSystem.currentSelectedGameObject : null;

			var used = false;
			if (SubmitWasPressed && selected != null)
			{
				used = ExecuteEvents.Execute( selected, GetBaseEventData(), ExecuteEvents.submitHandler );
			}
			if (!used && CancelWasPressed && selected != null)
			{
				used = ExecuteEvents.Execute( selected, GetBaseEventData(), ExecuteEvents.cancelHandler );
			}
			if (!used)
			{
				ProcessMove( selected );
			}
		}

		void ProcessMove( GameObject selected )
		{
			var move = MoveVector;
			if (Mathf.Abs( move.x ) <= analogMoveThreshold && Mathf.Abs( move.y ) <= analogMoveThreshold)
			{
				moving = false;
				return;
			}

			var direction = Mathf.Abs( move.x ) > Mathf.Abs( move.y )
				? new Vector2( Mathf.Sign( move.x ), 0.0f )
				: new Vector2( 0.0f, Mathf.Sign( move.y ) );
			var now = Time.unscaledTime;
			if (moving && direction == lastMoveDirection)
			{
				if (now < nextMoveRepeatTime)
				{
					return;
				}
				nextMoveRepeatTime = now + moveRepeatDelayDuration;
			}
			else
			{
				moving = true;
				lastMoveDirection = direction;
				nextMoveRepeatTime = now + moveRepeatFirstDuration;
			}

			if (selected != null)
			{
				var axisEventData = GetAxisEventData( move.x, move.y, analogMoveThreshold );
				if (axisEventData.moveDir != MoveDirection.None)
				{
					ExecuteEvents.Execute( selected, axisEventData, ExecuteEvents.moveHandler );
				}
			}
		}
	}
}
