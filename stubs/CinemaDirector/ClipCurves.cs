// Stand-in for the cutscene add-on (CinemaDirector): actor curve clips (a member of an actor's component driven
// by curves over the clip's span).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace CinemaDirector
{
    public enum PropertyTypeInfo { Int, Long, Float, Double, Vector2, Vector3, Vector4, Quaternion, Color }

    // One driven member: the component type, the member, its kind and up to four curves over cutscene time.
    [Serializable]
    public class MemberClipCurveData
    {
        public string Type;
        public string PropertyName;
        public bool IsProperty;
        public PropertyTypeInfo PropertyType;
        public AnimationCurve Curve1;
        public AnimationCurve Curve2;
        public AnimationCurve Curve3;
        public AnimationCurve Curve4;
    }

    public class CinemaActorClipCurve : CinemaActorAction
    {
        public List<MemberClipCurveData> CurveData = new List<MemberClipCurveData>();

        // Own API (the add-on's editor does this): drive `name` of `component`; the curves start flat at its value.
        public void AddClipCurveData(Component component, string name, bool isProperty, PropertyTypeInfo type)
        {
            var data = new MemberClipCurveData
            {
                Type = component.GetType().Name, PropertyName = name, IsProperty = isProperty, PropertyType = type,
            };
            if (initializeClipCurves(data, component)) CurveData.Add(data);
        }

        // Flat curves over the span from the member's current value.
        protected virtual bool initializeClipCurves(MemberClipCurveData data, Component component)
        {
            var parts = Split(GetCurrentValue(component, data.PropertyName, data.IsProperty), data.PropertyType);
            if (parts == null) return false;
            var curves = new AnimationCurve[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                if (float.IsNaN(parts[i]) || float.IsInfinity(parts[i])) return false;
                curves[i] = AnimationCurve.Linear(Firetime, parts[i], Firetime + Duration, parts[i]);
            }
            data.Curve1 = curves[0];
            if (curves.Length > 1) data.Curve2 = curves[1];
            if (curves.Length > 2) data.Curve3 = curves[2];
            if (curves.Length > 3) data.Curve4 = curves[3];
            return true;
        }

        protected object GetCurrentValue(Component component, string propertyName, bool isProperty)
        {
            if (component == null || string.IsNullOrEmpty(propertyName)) return null;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            if (isProperty)
            {
                var p = component.GetType().GetProperty(propertyName, flags);
                return p != null ? p.GetValue(component, null) : null;
            }
            var f = component.GetType().GetField(propertyName, flags);
            return f != null ? f.GetValue(component) : null;
        }

        public override void Trigger(GameObject Actor) { Sample(Actor, 0f); }
        public override void UpdateTime(GameObject Actor, float time, float deltaTime) { Sample(Actor, time); }
        public override void SetTime(GameObject Actor, float time, float deltaTime) { Sample(Actor, time); }
        public override void End(GameObject Actor) { Sample(Actor, Duration); }

        // sets every driven member of the actor to the curves' values at (span) time
        void Sample(GameObject actor, float time)
        {
            if (actor == null) return;
            float t = Firetime + time;
            foreach (var data in CurveData)
            {
                var component = actor.GetComponent(data.Type);
                if (component == null || data.Curve1 == null) continue;
                object value = Join(data, t);
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                if (data.IsProperty)
                {
                    var p = component.GetType().GetProperty(data.PropertyName, flags);
                    if (p != null && p.CanWrite) p.SetValue(component, value, null);
                }
                else
                {
                    var f = component.GetType().GetField(data.PropertyName, flags);
                    if (f != null) f.SetValue(component, value);
                }
            }
        }

        static float[] Split(object value, PropertyTypeInfo type)
        {
            if (value == null) return null;
            switch (type)
            {
                case PropertyTypeInfo.Int:
                case PropertyTypeInfo.Long:
                case PropertyTypeInfo.Float:
                case PropertyTypeInfo.Double:
                    return new[] { Convert.ToSingle(value) };
                case PropertyTypeInfo.Vector2: { var v = (Vector2)value; return new[] { v.x, v.y }; }
                case PropertyTypeInfo.Vector3: { var v = (Vector3)value; return new[] { v.x, v.y, v.z }; }
                case PropertyTypeInfo.Vector4: { var v = (Vector4)value; return new[] { v.x, v.y, v.z, v.w }; }
                case PropertyTypeInfo.Quaternion: { var q = (Quaternion)value; return new[] { q.x, q.y, q.z, q.w }; }
                case PropertyTypeInfo.Color: { var c = (Color)value; return new[] { c.r, c.g, c.b, c.a }; }
            }
            return null;
        }

        static object Join(MemberClipCurveData d, float t)
        {
            float a = d.Curve1.Evaluate(t);
            float b = d.Curve2 != null ? d.Curve2.Evaluate(t) : 0f;
            float c = d.Curve3 != null ? d.Curve3.Evaluate(t) : 0f;
            float e = d.Curve4 != null ? d.Curve4.Evaluate(t) : 0f;
            switch (d.PropertyType)
            {
                case PropertyTypeInfo.Int: return (int)Math.Round(a);
                case PropertyTypeInfo.Long: return (long)Math.Round(a);
                case PropertyTypeInfo.Double: return (double)a;
                case PropertyTypeInfo.Vector2: return new Vector2(a, b);
                case PropertyTypeInfo.Vector3: return new Vector3(a, b, c);
                case PropertyTypeInfo.Vector4: return new Vector4(a, b, c, e);
                case PropertyTypeInfo.Quaternion: return new Quaternion(a, b, c, e);
                case PropertyTypeInfo.Color: return new Color(a, b, c, e);
                default: return a;
            }
        }
    }
}
