/*
 * Actor events and actions that drive an actor's legacy Animation component by clip name:
 * cross-fade, rewind, stop, sample a single time, or play a clip scrubbed to timeline time. Actors
 * without that component are skipped, and none of the events undoes its effect on Reverse.
 */
using System;
using UnityEngine;
using CinemaDirector;
using CinemaDirector.Helpers;

namespace CinemaDirector
{
	[CutsceneItem("Animation", "Cross Fade Animation", CutsceneItemGenre.ActorItem)]
	public class CrossFadeAnimationEvent : CinemaActorEvent
	{
		public PlayMode PlayMode;
		public string Animation = String.Empty;
		public float TargetWeight = 1;

		public override void Trigger(GameObject actor)
		{
			if (actor == null)
			{
				return;
			}
			Animation anim = actor.GetComponent<Animation>();
			if (anim == null)
			{
				return;
			}

			// TargetWeight is passed as the cross-fade length in seconds.
			anim.CrossFade(Animation, TargetWeight, PlayMode);
		}

		public override void Reverse(GameObject actor)
		{
		}
	}

	[CutsceneItem("Animation", "Play Animation", CutsceneItemGenre.ActorItem)]
	public class PlayAnimationEvent : CinemaActorAction
	{
		public AnimationClip animationClip;
		public WrapMode wrapMode;
		
		/// <summary>
		/// A non-looping clip cannot outlast itself, so the action is shortened to the clip's
		/// length: a 2-second Once clip on a 3-second action gives Duration 2.
		/// </summary>
		public void Update()
		{
			if (wrapMode != WrapMode.Loop && wrapMode != WrapMode.PingPong && animationClip)
			{
				if (Duration > animationClip.length)
				{
					Duration = animationClip.length;
				}
			}
		}
		public override void Trigger(GameObject Actor)
		{
			var anim = Actor.GetComponent<Animation>();
			if (animationClip == null || anim == null)
			{
				return;
			}

			anim.wrapMode = wrapMode;
		}

		public override void UpdateTime(GameObject Actor, float runningTime, float deltaTime)
		{
			var anim = Actor.GetComponent<Animation>();

			if (anim == null || animationClip == null)
			{
				return;
			}

			// The clip is registered under its own name on first use, so the actor's Animation
			// does not need it beforehand.
			if (anim[animationClip.name] == null)
			{
				anim.AddClip(animationClip, animationClip.name);
			}

			var state = anim[animationClip.name];

			if (!anim.IsPlaying(animationClip.name))
			{
				anim.wrapMode = wrapMode;
				anim.Play(animationClip.name);
			}

			// Enabling the state, sampling and disabling it again poses the actor at exactly
			// runningTime without the component advancing the clip itself. This keeps the pose in
			// step with scrubbing.
			state.time = runningTime;
			state.enabled = true;
			anim.Sample();
			state.enabled = false;
		}

		public override void End(GameObject Actor)
		{
			var anim = Actor.GetComponent<Animation>();
			if (anim != null)
			{
				anim.Stop();
			}
		}
	}

	
	[CutsceneItem("Animation", "Rewind Animation", CutsceneItemGenre.ActorItem)]
	public class RewindAnimationEvent : CinemaActorEvent
	{
		public string Animation = String.Empty;

		public override void Trigger(GameObject actor)
		{
			if (actor == null)
			{
				return;
			}
			var anim = actor.GetComponent<Animation>();
			if (anim == null)
			{
				return;
			}

			anim.Rewind(Animation);
		}

		public override void Reverse(GameObject actor)
		{

		}
	}

	[CutsceneItem("Animation", "Sample Animation", CutsceneItemGenre.ActorItem)]
	public class SampleAnimationEvent : CinemaActorEvent
	{
		public float Time = 0.0f;
		public string Animation = String.Empty;

		public override void Trigger(GameObject actor)
		{
			if (actor == null)
			{
				return;
			}

			var anim = actor.GetComponent<Animation>();
			if (anim == null)
			{
				return;
			}

			// The state is looked up by name, and the actor is posed at Time only for this frame's
			// sample.
			anim[Animation].time = Time;
			anim[Animation].enabled = true;
			anim.Sample();
			anim[Animation].enabled = false;
		}

		public override void Reverse(GameObject actor)
		{
			
		}
	}

	[CutsceneItem("Animation", "Stop Animation", CutsceneItemGenre.ActorItem)]
	public class StopAnimationEvent : CinemaActorEvent
	{
		public string Animation = String.Empty;

		public override void Trigger(GameObject actor)
		{
			if (actor == null)
			{
				return;
			}
			var anim = actor.GetComponent<Animation>();
			if (anim == null)
			{
				return;
			}

			anim.Stop(Animation);
		}

		public override void Reverse(GameObject actor)
		{
		}
	}
}
