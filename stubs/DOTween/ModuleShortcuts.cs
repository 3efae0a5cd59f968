// Stand-in for the DOTween add-on (DG.Tweening): shortcut tweens on sprites, cameras and UI (target = the component).
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ModuleShortcutExtensions
    {
        // Fades the alpha of the renderer's color.
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return DOTween.To(() => target.color.a, a =>
            {
                Color c = target.color;
                c.a = a;
                target.color = c;
            }, endValue, duration).SetTarget(target);
        }

        // Fades the alpha of the graphic's color (Image, Text, ...).
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return DOTween.To(() => target.color.a, a =>
            {
                Color c = target.color;
                c.a = a;
                target.color = c;
            }, endValue, duration).SetTarget(target);
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return DOTween.ToVector2(() => target.anchoredPosition,
                x => target.anchoredPosition = snapping ? new Vector2((float)Math.Round(x.x), (float)Math.Round(x.y)) : x,
                endValue, duration).SetTarget(target);
        }

        // Shakes the camera's local position.
        public static Tweener DOShakePosition(this Camera target, float duration, float strength = 3, int vibrato = 10,
            float randomness = 90, bool fadeOut = true)
        {
            Transform transform = target.transform;
            return DOTween.Add(new ShakeTweener(() => transform.localPosition, x => transform.localPosition = x,
                duration, strength, vibrato, randomness, fadeOut)).SetTarget(target);
        }
    }
}
