/*
 * Builds flat animation curves for a clip from a member's value at the moment the curves are set
 * up. initializeClipCurves reads the current value of the named field or property on the component
 * and checks that no part of it is infinite or NaN. It then writes one constant linear curve per
 * part into the clip curve data, running from the clip's fire time to its end. Scalars fill only
 * Curve1, Vector2 fills Curve1 and Curve2, Vector3 fills three curves, and Vector4, Quaternion and
 * Color fill four.
 */
using UnityEngine;
using System;
using CinemaDirector.Helpers;

namespace CinemaDirector
{
    [Serializable]
    [CutsceneItem("Curve Clip", "Actor Curve Clip with Transform", CutsceneItemGenre.CurveClipItem)]
    public class CinemaActorClipCurveTransforms : CinemaActorClipCurve
    {
        public Transform initTransform, endTransform;
        /// <summary>
        /// Returns false, with this member's curves left unset, when any part of the current value
        /// is infinite or NaN. Returns true otherwise, including for property types not handled
        /// below, which get no curves at all.
        /// </summary>
        protected override bool initializeClipCurves(MemberClipCurveData data, Component component)
        {
            object currentValue = GetCurrentValue(component, data.PropertyName, data.IsProperty);

            PropertyTypeInfo propertyType = data.PropertyType;

            // The curves span the clip on the timeline: with Firetime 2 and Duration 3, each key
            // pair sits at times 2 and 5.
            float startTime = this.Firetime;
            float endTime = this.Firetime + this.Duration;

            if (propertyType == PropertyTypeInfo.Int
                || propertyType == PropertyTypeInfo.Long
                || propertyType == PropertyTypeInfo.Float
                || propertyType == PropertyTypeInfo.Double)
            {
                float current;
                // The parse result is ignored, so if the text cannot be parsed, current stays 0
                // and the curve is flat at 0.
                float.TryParse(currentValue.ToString(), out current);

                if (Single.IsInfinity(current) || Single.IsNaN(current))
                    return false;

                // The start and end keys hold the same value, so the curve is constant: a value of
                // 5 over times 2 to 5 reads 5 everywhere.
                data.Curve1 = AnimationCurve.Linear(startTime, current, endTime, current);

            }
            else if (propertyType == PropertyTypeInfo.Vector2)
            {
                // Unboxing needs the stored value to be exactly a Vector2; x goes to Curve1 and y
                // to Curve2.
                Vector2 current = (Vector2)currentValue;

                if (Single.IsInfinity(current.x) || Single.IsInfinity(current.y) || Single.IsNaN(current.x) || Single.IsNaN(current.y))
                    return false;

                data.Curve1 = AnimationCurve.Linear(startTime, current.x, endTime, current.x);
                data.Curve2 = AnimationCurve.Linear(startTime, current.y, endTime, current.y);
            }
            else if (propertyType == PropertyTypeInfo.Vector3)
            {
                Vector3 current = (Vector3)currentValue;

                if (Single.IsInfinity(current.x)
                    || Single.IsInfinity(current.y)
                    || Single.IsInfinity(current.z)
                    || Single.IsNaN(current.x)
                    || Single.IsNaN(current.y)
                    || Single.IsNaN(current.z))
                    return false;

                data.Curve1 = AnimationCurve.Linear(startTime, current.x, endTime, current.x);
                data.Curve2 = AnimationCurve.Linear(startTime, current.y, endTime, current.y);
                data.Curve3 = AnimationCurve.Linear(startTime, current.z, endTime, current.z);
            }
            else if (propertyType == PropertyTypeInfo.Vector4)
            {
                Vector4 current = (Vector4)currentValue;

                if (Single.IsInfinity(current.x)
                    || Single.IsInfinity(current.y)
                    || Single.IsInfinity(current.z)
                    || Single.IsInfinity(current.w)
                    || Single.IsNaN(current.x)
                    || Single.IsNaN(current.y)
                    || Single.IsNaN(current.z)
                    || Single.IsNaN(current.w))
                    return false;

                data.Curve1 = AnimationCurve.Linear(startTime, current.x, endTime, current.x);
                data.Curve2 = AnimationCurve.Linear(startTime, current.y, endTime, current.y);
                data.Curve3 = AnimationCurve.Linear(startTime, current.z, endTime, current.z);
                data.Curve4 = AnimationCurve.Linear(startTime, current.w, endTime, current.w);
            }
            else if (propertyType == PropertyTypeInfo.Quaternion)
            {
                // Quaternion components are stored raw as x, y, z and w in four separate curves,
                // not as Euler angles.
                Quaternion current = (Quaternion)currentValue;

                if (Single.IsInfinity(current.x) 
                    || Single.IsInfinity(current.y) 
                    || Single.IsInfinity(current.z)
                    || Single.IsInfinity(current.w)
                    || Single.IsNaN(current.x) 
                    || Single.IsNaN(current.y) 
                    || Single.IsNaN(current.z) 
                    || Single.IsNaN(current.w))
                    return false;

                data.Curve1 = AnimationCurve.Linear(startTime, current.x, endTime, current.x);
                data.Curve2 = AnimationCurve.Linear(startTime, current.y, endTime, current.y);
                data.Curve3 = AnimationCurve.Linear(startTime, current.z, endTime, current.z);
                data.Curve4 = AnimationCurve.Linear(startTime, current.w, endTime, current.w);
            }
            else if (propertyType == PropertyTypeInfo.Color)
            {
                // Color channels map r, g, b and a to Curve1 through Curve4.
                Color current = (Color)currentValue;

                if (Single.IsInfinity(current.r) || Single.IsInfinity(current.g) || Single.IsInfinity(current.b) || Single.IsInfinity(current.a)
                                                 || Single.IsNaN(current.r) || Single.IsNaN(current.g) || Single.IsNaN(current.b) || Single.IsNaN(current.a))
                    return false;

                data.Curve1 = AnimationCurve.Linear(startTime, current.r, endTime, current.r);
                data.Curve2 = AnimationCurve.Linear(startTime, current.g, endTime, current.g);
                data.Curve3 = AnimationCurve.Linear(startTime, current.b, endTime, current.b);
                data.Curve4 = AnimationCurve.Linear(startTime, current.a, endTime, current.a);
            }

            return true;
        }
    }
}
