/*
 * Cutscene timeline items that drive the scene's ProCamera2D camera. The target events add,
 * re-weight or remove entries in the camera's target list. The zoom event sets the pixel-perfect
 * zoom level, and the shake, pan and timed-influence actions run over their span on the timeline.
 * The revertable events snapshot the camera state they change before they act, so the cutscene can
 * put it back. Every item reaches the camera through the shared ProCamera2D.Instance or
 * GameManager.CSCamera and holds no camera reference of its own.
 */
using System;
using System.Collections.Generic;
using CinemaDirector.Helpers;
using UnityEngine;

using Com.LuisPedroFonseca.ProCamera2D;


namespace CinemaDirector
{
    [CutsceneItem("CrossingSouls/ProCamera2D", "Add Camera Targets", CutsceneItemGenre.GlobalItem)]
    public class AddCameraTargets: CinemaGlobalEvent, IRevertable
    {
        /// <summary>
        /// Each entry is used in two ways: as a key to find an existing camera target, and as the
        /// source of the transform, influences and offset when the target has to be added.
        /// </summary>
        public CameraTarget[] targets;
        /// <summary>
        /// Seconds over which influence changes and new targets blend in.
        /// </summary>
        public float duration;

        [Header("Camera Targerts")]
        public bool destroyCameraTargets;

        #region Revert info

        [Header("RevertMode")]
        public RevertMode editorRevertMode;
        public RevertMode runtimeRevertMode;
        public RevertMode EditorRevertMode { get { return editorRevertMode; } set { editorRevertMode = value; } }
        public RevertMode RuntimeRevertMode { get { return runtimeRevertMode; } set { runtimeRevertMode = value; } }

        #endregion

        #region General Settings

        /// <summary>
        /// Nothing in this class reads this field.
        /// </summary>
        public float removeDuration;

        #endregion


        public override void Trigger()
        {
            // Clears every current target with zero duration before the loop, so every listed
            // entry is then searched against an empty list.
            if(destroyCameraTargets)
                ProCamera2D.Instance.RemoveAllCameraTargets(0);

            foreach (var item in targets)
            {                

                // A target already on the camera that follows the entry's transform only has its influences
                // re-tweened, so triggering the event twice does not stack duplicate targets.
                var _target = ProCamera2D.Instance.CameraTargets.Find(x => x.TargetTransform == item.TargetTransform);
                if (_target != null)
                {
                    ProCamera2D.Instance.AdjustCameraTargetInfluence(_target, item.TargetInfluenceH, item.TargetInfluenceV, duration);
                }
                else
                {
                    ProCamera2D.Instance.AddCameraTarget(item.TargetTransform, item.TargetInfluenceH, item.TargetInfluenceV, duration, item.TargetOffset);
                }
            }
        }

        public RevertInfo[] CacheState()
        {
            // The list is copied so later adds and removes on the camera do not change the
            // snapshot kept for reverting.
            List<CameraTarget> _targets = new List<CameraTarget>(ProCamera2D.Instance.CameraTargets);

            return new RevertInfo[]
            {
                new RevertInfo(this, ProCamera2D.Instance, "CameraTargets", _targets), 
            };
        }
    }

    [CutsceneItem("CrossingSouls/ProCamera2D", "Change Camera Zoom", CutsceneItemGenre.GlobalItem)]
    public class ChangeCameraZoom : CinemaGlobalEvent, IRevertable
    {
        [Header("RevertMode")]
        public RevertMode editorRevertMode;
        public RevertMode runtimeRevertMode;
        public RevertMode EditorRevertMode { get { return editorRevertMode; } set { editorRevertMode = value; } }
        public RevertMode RuntimeRevertMode { get { return runtimeRevertMode; } set { runtimeRevertMode = value; } }

        /// <summary>
        /// Clamped to 0..3 in the inspector, and the value is written straight to the pixel-perfect
        /// component's Zoom.
        /// </summary>
        [Range(0,3)]
        public int zoom = 1;

        public override void Trigger()
        {
            ProCamera2DPixelPerfect proCamera2DPixelPerfect = ProCamera2D.Instance.GetComponent <ProCamera2DPixelPerfect>();

            proCamera2DPixelPerfect.Zoom = zoom;
            // Setting Zoom alone does not resize the camera; this call applies the new level.
            proCamera2DPixelPerfect.ResizeCameraToPixelPerfect();
        }

        public RevertInfo[] CacheState()
        {
            ProCamera2DPixelPerfect proCamera2DPixelPerfect = ProCamera2D.Instance.GetComponent<ProCamera2DPixelPerfect>();

            int _zoom = proCamera2DPixelPerfect.Zoom;         

            return new RevertInfo[]
            {
                new RevertInfo(this, proCamera2DPixelPerfect, "Zoom", _zoom),
            };
        }
    }

    [CutsceneItem("CrossingSouls/ProCamera2D", "Constant Shake", CutsceneItemGenre.GlobalItem)]
    public class ConstantShakeGlobalEvent : CinemaGlobalAction
    {
        public ConstantShakePreset constantShake;
        public EaseType ease;
        public float timeToStop = 0.25f;
        public bool stopAtEventEnd = true;
        public ConstantShakeGlobalEvent() { }

        public override void Initialize() { }
        public override void Trigger()
        {
            GameManager.CSCamera.ConstantShake(constantShake);
        }
        public override void UpdateTime(float time, float deltaTime) { }
        /// <summary>
        /// With stopAtEventEnd off, the shake keeps going after the action ends, because Stop does
        /// nothing.
        /// </summary>
        public override void End()
        {
            if(stopAtEventEnd)
                GameManager.CSCamera.StopShaking(timeToStop);
        }
        public override void Stop() { }
    }

    [CutsceneItem("CrossingSouls/ProCamera2D", "Pan", CutsceneItemGenre.GlobalItem)]
    public class Pan : CinemaGlobalAction
    {
        public Transform target;
        public Transform initPosition;
        public Transform endPosition;
        public EaseType ease;
        public Pan() { }

        public override void Initialize() { }
        public override void Trigger()
        {
            target.position = initPosition.position;
        }
        /// <summary>
        /// The eased fraction is time/duration. For example, at time 1 of a 2-second action the
        /// fraction is 0.5, and EaseFromTo maps it through ease for x and y separately. The
        /// target's own z is kept.
        /// </summary>
        public override void UpdateTime(float time, float deltaTime)
        {
            target.position = new Vector3(Com.LuisPedroFonseca.ProCamera2D.Utils.EaseFromTo(initPosition.position.x, endPosition.position.x, time / duration, ease),
                Com.LuisPedroFonseca.ProCamera2D.Utils.EaseFromTo(initPosition.position.y, endPosition.position.y, time / duration, ease), target.position.z);
        }
        public override void End() { }
        public override void Stop() { }
    }

    [CutsceneItem("CrossingSouls/ProCamera2D", "Remove Camera Target", CutsceneItemGenre.GlobalItem)]
    public class RemoveCameraTarget : CinemaGlobalEvent, IRevertable
    {
        public Transform targetTransform;        
        public float duration;

        #region Revert info

        [Header("RevertMode")]
        public RevertMode editorRevertMode;
        public RevertMode runtimeRevertMode;
        public RevertMode EditorRevertMode { get { return editorRevertMode; } set { editorRevertMode = value; } }
        public RevertMode RuntimeRevertMode { get { return runtimeRevertMode; } set { runtimeRevertMode = value; } }

        #endregion

        public override void Trigger()
        {
            // Only the target matching targetTransform is removed, and it fades out over duration.
            ProCamera2D.Instance.RemoveCameraTarget(targetTransform, duration);
        }

        public RevertInfo[] CacheState()
        {
            List<CameraTarget> _targets = new List<CameraTarget>(ProCamera2D.Instance.CameraTargets);

            return new RevertInfo[]
            {
                new RevertInfo(this, ProCamera2D.Instance, "CameraTargets", _targets),
            };
        }
    }

    [CutsceneItem("CrossingSouls/ProCamera2D", "Remove Camera Targets", CutsceneItemGenre.GlobalItem)]
    public class RemoveCameraTargets : CinemaGlobalEvent, IRevertable
    {
        public Transform[] targetsTransform;
        public float duration;

        #region Revert info

        [Header("RevertMode")]
        public RevertMode editorRevertMode;
        public RevertMode runtimeRevertMode;
        public RevertMode EditorRevertMode { get { return editorRevertMode; } set { editorRevertMode = value; } }
        public RevertMode RuntimeRevertMode { get { return runtimeRevertMode; } set { runtimeRevertMode = value; } }

        #endregion

        public override void Trigger()
        {

            // Each transform is removed with the same duration, in array order.
            for (int i = 0; i < targetsTransform.Length; i++)
            {
                ProCamera2D.Instance.RemoveCameraTarget(targetsTransform[i], duration);
            }
        }

        public RevertInfo[] CacheState()
        {
            List<CameraTarget> _targets = new List<CameraTarget>(ProCamera2D.Instance.CameraTargets);

            return new RevertInfo[]
            {
                new RevertInfo(this, ProCamera2D.Instance, "CameraTargets", _targets),
            };
        }
    }

    [CutsceneItem("CrossingSouls/ProCamera2D", "Apply Influences Timed", CutsceneItemGenre.GlobalItem)]
    public class TimedInfluence : CinemaGlobalAction
    {
        public ProCamera2DTriggerInfluence influence;
        public TimedInfluence() { }

        /// <summary>
        /// The influence is hidden until Trigger. Shrinking starts InfluenceSmoothness seconds
        /// before the end: with duration 5 and smoothness 1, timeToBack is 4.
        /// </summary>
        public override void Initialize() {
            if (startScale == null)
                startScale = influence.transform.localScale;
            influence.gameObject.SetActive(false);
            timeToBack = duration - influence.InfluenceSmoothness;
        }
        public override void Trigger()
        {
            StopAllCoroutines();
            if (startScale.HasValue)
                influence.transform.localScale = startScale.Value;
            flag = false;
            influence.gameObject.SetActive(true);
        }        
        public override void End()
        {
            influence.gameObject.SetActive(false);        
        }
        private float timeToBack;
        private Vector3? startScale;

        /// <summary>
        /// Once set, this flag stays true until the next Trigger, so the shrink coroutine is
        /// started at most once per play.
        /// </summary>
        private bool flag;
        public override void UpdateTime(float time, float deltaTime)
        {
            if(time >= timeToBack && flag == false)
            {
                Debug.Log("Entra");
                flag = true;
                StartCoroutine(InfluenceSmoothnessBackward(influence.InfluenceSmoothness));
            }
        }

        /// <summary>
        /// For `time` seconds of real time, the influence's scale shrinks every frame by the
        /// frame's deltaTime on each axis.
        /// </summary>
        System.Collections.IEnumerator InfluenceSmoothnessBackward(float time)
        {
            float t = Time.realtimeSinceStartup;
            while (time+t >  Time.realtimeSinceStartup)
            { 
                influence.transform.localScale -= Vector3.one * Time.deltaTime;
                yield return null;
            }

            yield break;
        }
    }
}
