/*
 * Does the same add-or-adjust step as the smooth camera-target event, optionally clearing all
 * targets first. It then snaps the camera straight to the target transform instead of waiting for
 * it to move there. CacheState copies the current target list so the revert system can restore
 * "CameraTargets".
 */
using UnityEngine;
using CinemaDirector;
using System;
using System.Collections.Generic;

using Com.LuisPedroFonseca.ProCamera2D;
using CinemaDirector.Helpers;

namespace CinemaDirector
{
	/// <summary>
	/// This event allows the cutscene to add a camera target and move the camera to it at once.
	/// </summary>
	[CutsceneItemAttribute("CrossingSouls/ProCamera2D", "Add Camera Target Instantly", CutsceneItemGenre.GlobalItem)]
	public class AddCameraTargetInstantly : CinemaGlobalEvent, IRevertable
	{
		public Transform targetTransform;
		public float duration = 0f;
		[Header("Camera Targerts")]
		public bool destroyCameraTargets = false;
		[Range(0,1)]
		public float targetInfluenceH = 1f;
		[Range(0,1)]
		public float targetInfluenceV = 1f;
		public Vector2 targetOffset = new Vector2(0,0);

		
		/// <summary>
		/// Add the camera target and move the camera to it.
		/// </summary>
		public override void Trigger ()
		{
			if(destroyCameraTargets)
			{
				// Runs before the lookup, so when clearing is on, the transform is re-added with
				// targetOffset rather than adjusted.
				ProCamera2D.Instance.RemoveAllCameraTargets(0f);
			}

			CameraTarget cameraTarget = ProCamera2D.Instance.GetCameraTarget (targetTransform);

			if (cameraTarget != null)
			{
				// An existing target only gets new influences over duration; its offset is left as
				// it was.
				ProCamera2D.Instance.AdjustCameraTargetInfluence (cameraTarget, targetInfluenceH, targetInfluenceV, duration);
			}
			else
			{
				ProCamera2D.Instance.AddCameraTarget (targetTransform, targetInfluenceH, targetInfluenceV, duration, targetOffset);
			}

			// The jump uses the transform's own position, not position plus targetOffset, and
			// happens at once even when duration is above zero.
			ProCamera2D.Instance.MoveCameraInstantlyToPosition(targetTransform.position);
		}

		
		#region IRevertable Implementation
		[Header("RevertMode")]
		public RevertMode editorRevertMode;
		public RevertMode runtimeRevertMode;

		
		public RevertInfo[] CacheState() {
			// A separate list, so later changes to the camera's targets do not touch this
			// snapshot.
			List<CameraTarget> ct = new List<CameraTarget>(ProCamera2D.Instance.CameraTargets);
			return new RevertInfo[]
			{
			        new RevertInfo(this, ProCamera2D.Instance, "CameraTargets", ct)
			};   
		}
		public RevertMode EditorRevertMode {
			get { return editorRevertMode; }
			set { editorRevertMode = value; }
		}
		public RevertMode RuntimeRevertMode {
			get { return runtimeRevertMode; }
			set { runtimeRevertMode = value; }
		}
		#endregion
	}
}
