/*
 * Actor events that each make one call on the actor's Animator when they fire: match target, IK
 * goals and weights, look-at position, or avatar target. Each one silently does nothing when the
 * actor has no Animator. The values are set once at trigger time, and nothing is re-applied or
 * undone afterwards.
 */
using CinemaDirector.Helpers;
using UnityEngine;

namespace CinemaDirector
{
	[CutsceneItem("Animator", "Match Target", CutsceneItemGenre.MecanimItem)]
	public class MatchTargetEvent : CinemaActorEvent
	{
		public GameObject target;
		public AvatarTarget avatarTarget;
		public float startTime;
		public float targetTime;

		public override void Trigger(GameObject actor)
		{
			Animator anim = actor.GetComponent<Animator>();
			if (anim == null)
			{
				return;
			}

			// Position weight one on all axes and rotation weight zero: the body part is moved
			// onto the target's position, and its rotation is left alone.
			MatchTargetWeightMask mask = new MatchTargetWeightMask(Vector3.one,0f);

			// startTime and targetTime are normalized times in the current state; for example, 0.2
			// and 0.6 blend the match over that stretch of the clip.
			anim.MatchTarget(target.transform.position, target.transform.rotation, avatarTarget, mask, startTime, targetTime);
		}
	}
	
	[CutsceneItem("Animator", "Set IK Position", CutsceneItemGenre.ActorItem)]
	public class SetIKPositionAnimatorEvent : CinemaActorEvent
	{
		public AvatarIKGoal Goal;
		public Vector3 GoalPosition;

		public override void Trigger(GameObject actor)
		{
			var anim = actor.GetComponent<Animator>();
			if (anim == null)
			{
				return;
			}

			// Sets the goal in world space; it shows only while the matching position weight is
			// above zero.
			anim.SetIKPosition(Goal, GoalPosition);
		}
	}
	
	[CutsceneItem("Animator", "Set IK Position Weight", CutsceneItemGenre.ActorItem)]
	public class SetIKPositionWeightAnimatorEvent : CinemaActorEvent
	{
		public AvatarIKGoal Goal;
		public float Value;

		public override void Trigger(GameObject actor)
		{
			var anim = actor.GetComponent<Animator>();
			if (anim == null)
			{
				return;
			}

			// A weight of 0 leaves the animated pose, and 1 uses the IK goal fully.
			anim.SetIKPositionWeight(Goal, Value);
		}
	}
	
	[CutsceneItem("Animator", "Set IK Rotation", CutsceneItemGenre.ActorItem)]
	public class SetIKRotationAnimatorEvent : CinemaActorEvent
	{
		public AvatarIKGoal Goal;
		public Quaternion GoalRotation;
		
		public override void Trigger(GameObject actor)
		{
			var anim = actor.GetComponent<Animator>();
			if (anim == null)
			{
				return;
			}

			anim.SetIKRotation(Goal, GoalRotation);
		}
	}
	
	[CutsceneItem("Animator", "Set IK Rotation Weight", CutsceneItemGenre.ActorItem)]
	public class SetIKRotationWeightAnimatorEvent : CinemaActorEvent
	{
		public AvatarIKGoal Goal;
		public float Value;

		public override void Trigger(GameObject actor)
		{
			var anim = actor.GetComponent<Animator>();
			if (anim == null)
			{
				return;
			}

			anim.SetIKRotationWeight(Goal, Value);
		}
	}
	
	[CutsceneItem("Animator", "Set Look At Position", CutsceneItemGenre.ActorItem, CutsceneItemGenre.MecanimItem)]
	public class SetLookAtPositionAnimatorEvent : CinemaActorEvent
	{
		public Transform LookAtPosition;

		public override void Trigger(GameObject actor)
		{
			var anim = actor.GetComponent<Animator>();
			if (anim == null)
			{
				return;	
			}

			// The transform's position is read once, so later moves of LookAtPosition are not
			// followed.
			anim.SetLookAtPosition(LookAtPosition.position);
		}
	}
	
	[CutsceneItem("Animator", "Set Target", CutsceneItemGenre.ActorItem)]
	public class SetTargetAnimatorEvent : CinemaActorEvent
	{
		public AvatarTarget TargetIndex;
		public float TargetNormalizedTime;

		public override void Trigger(GameObject actor)
		{
			Animator anim = actor.GetComponent<Animator>();
			if (anim == null)
			{
				return;
			}

			// Sets which avatar target is reported at the given normalized time of the current
			// state.
			anim.SetTarget(TargetIndex, TargetNormalizedTime);
		}
	}
}
