/*
 * Shared static helpers: integer and float math, pixel, unit and tile conversions, collider tag
 * and layer tests, DOTween sprite effects, steering vectors, random positions, direction vectors
 * and a cinematic wrapper that switches GameManager state. Blink and VisualHit target the renderer
 * in DOTween, so starting either or calling ClearTweens kills whichever is running and its OnKill
 * restores the sprite. The custom yield instructions at the end are polled by Unity coroutines
 * through keepWaiting; Flash uses the realtime one to switch its shader value off.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Com.LuisPedroFonseca.ProCamera2D;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

public static class Utils {
    /// <summary>
    /// Mathematical modulo, giving 0..m-1 for positive m: -7 % 3 is -1 in C#, and -1 + 3 gives 2.
    /// </summary>
    public static int Modulo(this int x, int m) {
        int r = x % m;
        return r >= 0 ? r : r + m;
    }
    /// <summary>
    /// Same rule for floats: -1.5 with m = 4 gives 2.5.
    /// </summary>
    public static float Modulo(float x, int m) {
        float result = x % m;
        return result >= 0.0f ? result : result + m;
    }

    /// <summary>
    /// Returns the sign of f as -1, 0 or 1.
    /// </summary>
    public static float RoundExclusiveInt(float f) {
        if (f > 0) {
            return 1;
        } else if (f < 0) {
            return -1;
        } else {
            return 0;
        }
    }

    /// <summary>
    /// Rounds to the given number of decimals by scaling: 3.14159 with digits 2 becomes 314.159,
    /// rounds to 314, then divides back to 3.14.
    /// </summary>
    public static float Round(this float value, int digits) {
        float mask = Mathf.Pow(10, digits);
        return Mathf.Round(value * mask) / mask;
    }

    // CAMERAS TILES
    public const float ratio = 0.04f;
    /// <summary>
    /// ratio equals 1 / pixelsPerUnit, so PixelsToUnits and UnitsToPixels undo each other only
    /// while this mutable pixelsPerUnit stays 25. A 16-pixel tile is 0.64 units, the cell size
    /// TileManager uses.
    /// </summary>
    public static float
        pixelsPerUnit = 25, // Size
        tileDimension = 16.0f; // Sprites

    /// <summary>
    /// Fans indexed directions out around baseAngle, odd indices to the plus side and even ones to
    /// the minus side: with base 90 and step 10, indices 0 to 4 give 90, 100, 80, 110 and 70.
    /// </summary>
    public static float GetShiftedAngle(int wayIndex, float baseAngle, float betweenAngle) {
        float actualAngle =
            (wayIndex % 2 != 0 ?
                baseAngle + betweenAngle * Mathf.Ceil(wayIndex / 2.0f) :
                baseAngle - betweenAngle * wayIndex / 2.0f);

        return actualAngle;
    }

    /// <summary>
    /// Not clamped: 15 in 10..20 gives 0.5, while 25 gives 1.5.
    /// </summary>
    public static float Normalize01(float value, float min, float max) {
        return (value - min) / (max - min);
    }

    public static float PixelsToUnits(float numberOfPixels) {
        return numberOfPixels * ratio;
    }

    /// <summary>
    /// TilesToUnits(2) = 16 * 0.04 * 2 = 1.28.
    /// </summary>
    public static float TilesToUnits(float numberOfTiles) {
        return PixelsToUnits(tileDimension) * numberOfTiles;
    }

    public static float UnitsToPixels(float numberOfUnits) {
        return numberOfUnits * pixelsPerUnit;
    }

    /// <summary>
    /// Collects T from parent first, then from each child subtree depth-first in hierarchy order.
    /// </summary>
    public static T[] GetAllComponentsInHierarchy<T>(this Transform parent) {
        var result = new List<T>();
        result.AddRange(parent.GetComponents<T>());
        foreach (Transform child in parent) {
            result.AddRange(child.GetAllComponentsInHierarchy<T>());
        }
        return result.ToArray();
    }

    /// <summary>
    /// Tries Find on aParent's direct children first, then recurses into each child in order,
    /// returning the first match or null.
    /// </summary>
    public static Transform FindDeepChild(this Transform aParent, string aName) {
        var result = aParent.Find(aName);
        if (result != null)
            return result;
        foreach (Transform child in aParent) {
            result = child.FindDeepChild(aName);
            if (result != null)
                return result;
        }
        return null;
    }

    /// <summary>
    /// The implicit conversion drops z; ToVector3 below sets z to 0.
    /// </summary>
    public static Vector2 ToVector2(this Vector3 vector) {
        return vector;
    }
    public static Vector3 ToVector3(this Vector2 vector) {
        return vector;
    }
    /// <summary>
    /// Only components passed in are replaced: v.With(y: 0) keeps v.x.
    /// </summary>
    public static Vector2 With(this Vector2 vector, float? x = null, float? y = null) {
        return new Vector2(x ?? vector.x, y ?? vector.y);
    }

    /// <summary>
    /// A null tag or layer name returns false before CompareTag is reached.
    /// </summary>
    public static bool CompareTagAndLayer(this Collider2D col, string tag, string layerMask) {
        if (tag == null || layerMask == null) return false;

        return col.CompareTag(tag) && CompareLayer(col, layerMask);
    }

    public static bool CompareTagAndLayer(this Collider2D col, string tag, LayerMask mask) {
        // Shift binds tighter than &, so this tests bit col.gameObject.layer of mask.
        return col.CompareTag(tag) && (mask.value & 1 << col.gameObject.layer) > 0;
    }

    public static bool CompareLayer(this Collider2D col, string layerMask) {
        // NameToLayer returns -1 for an unknown name; C# masks the shift count, so 1 << -1 is bit
        // 31 and only an object on layer 31 would match.
        return ((1 << LayerMask.NameToLayer(layerMask)) & (1 << col.gameObject.layer)) > 0;
    }

    public static bool IsInLayer(this Collider2D col, LayerMask mask) {
        return (mask.value & 1 << col.gameObject.layer) != 0;
    }

    public static bool CompareTagAndLayer(this Collider col, string tag, string layerMask) {
        if (tag == null || layerMask == null) return false;

        return col.CompareTag(tag) && CompareLayer(col, layerMask);
    }

    public static bool CompareTagAndLayer(this Collider col, string tag, LayerMask mask) {
        return col.CompareTag(tag) && (mask.value & 1 << col.gameObject.layer) > 0;
    }

    public static bool CompareLayer(this Collider col, string layerMask) {
        return ((1 << LayerMask.NameToLayer(layerMask)) & (1 << col.gameObject.layer)) > 0;
    }

    public static bool IsInLayer(this Collider col, LayerMask mask) {
        return (mask.value & 1 << col.gameObject.layer) > 0;
    }

    /// <summary>
    /// Kills any tween targeting the renderer first, so a new blink replaces a running one. Each
    /// loop hides the sprite for interval, then shows it for interval: loops 3 and interval 0.1
    /// take 0.6 s. OnKill re-enables the renderer so an interrupted blink never leaves it hidden,
    /// and action runs only on normal completion.
    /// </summary>
    public static void Blink(this SpriteRenderer renderer, int loops, float interval, System.Action action = null) {
        DOTween.Kill(renderer);
        Sequence sequence = DOTween.Sequence();
        sequence
            .AppendCallback(() => { renderer.enabled = false; }).AppendInterval(interval)
            .AppendCallback(() => { renderer.enabled = true; }).AppendInterval(interval)
            .SetLoops(loops).SetTarget(renderer).Play().OnKill(() => { renderer.enabled = true; })
            .OnComplete(() => { action?.Invoke(); });
    }

    /// <summary>
    /// framesAlternation becomes seconds using Time.deltaTime at call time, so 2 frames at 60 fps
    /// give about 0.033 s per colour. Completion and kill both reset the colour to white, but
    /// callback runs only on completion.
    /// </summary>
    public static void VisualHit(
        this SpriteRenderer renderer,
        int loops,
        int framesAlternation,
        Color firstColor,
        Color secondColor,
        System.Action<SpriteRenderer> callback = null) {
        DOTween.Kill(renderer);
        Sequence sequence = DOTween.Sequence();
        sequence
            .AppendCallback(() => { renderer.color = firstColor; }).AppendInterval(framesAlternation * Time.deltaTime)
            .AppendCallback(() => { renderer.color = secondColor; }).AppendInterval(framesAlternation * Time.deltaTime)
            .SetLoops(loops)
            .SetTarget(renderer)
            .OnKill(() => { renderer.color = Color.white; })
            .OnComplete(() => {
                renderer.color = Color.white;
                callback?.Invoke(renderer);
            });
        sequence.Play();
    }

    // Fotogramas pasan en 0,0333334 segundos en un juego corriendo a 30frames por segundo
    // si el juego corre a 60 o mas frames por segundo entonces se usa el timepo entre fotogramas
    // en caso de que los frames sean independendientes del tiempo
    public static float GetFramesInTime(int frames) {
        // Uses the shorter of the actual frame time and 1/30 s: at 60 fps, 3 frames give about
        // 0.05 s; at 20 fps deltaTime is 0.05, so 3 frames give 0.1 s, as if running at 30 fps.
        float timePerFrame = 0.033333335f;
        float deltaTime = Time.deltaTime;

        if (timePerFrame > deltaTime) {
            return deltaTime * frames;
        } else {
            return (timePerFrame) * frames;
        }
    }

    /// <summary>
    /// Killing also fires the OnKill handlers of Blink and VisualHit, restoring visibility and
    /// white colour.
    /// </summary>
    public static void ClearTweens(this SpriteRenderer renderer) {
        DOTween.Kill(renderer);
    }

    /// <summary>
    /// Clears the value after five fixed timesteps of unscaled time, 0.1 s with Unity's default
    /// 0.02 s step. The coroutine runs on monobehaviour, so deactivating its object stops the
    /// reset.
    /// </summary>
    public static void Flash(this Material material, MonoBehaviour monobehaviour) {
        material.SetFloat("Flash", 1);
        monobehaviour.StartCoroutine(new WaitForSecondsRealtimeWithAction(5 * Time.fixedDeltaTime, () => { material.SetFloat("Flash", 0); }));
    }

    /// <summary>
    /// Each pass is 0.1 s on and 0.1 s off in scaled time; times 0 does nothing, and a negative
    /// count keeps decreasing without reaching 0.
    /// </summary>
    public static IEnumerator FlashTimes(this Material material, int times) {
        while (times != 0) {
            material.SetFloat("Flash", 1);
            yield return new WaitForSeconds(0.1f);
            material.SetFloat("Flash", 0);
            yield return new WaitForSeconds(0.1f);
            times--;
        }
    }

    // STEERING /////////////////////////

    public static Vector2 Flee(Vector2 source, Vector2 target, Vector2 currentVelocity, float speed, float force, bool arrival = false, float slowingRadius = 0.0f, Vector2? arrivalTarget = null) {
        // Fleeing is seeking with source and target swapped, so the desired velocity points from
        // target toward source.
        return Seek(target, source, currentVelocity, force, speed, arrival, slowingRadius, arrivalTarget);
    }

    public static Vector2 Flee(Vector2 source, Vector2 target, Vector2 currentVelocity, float speed, bool arrival = false, float slowingRadius = 0.0f, Vector2? arrivalTarget = null) {
        return Seek(target, source, currentVelocity, speed, arrival, slowingRadius, arrivalTarget);
    }

    public static Vector2 Seek(Vector2 source, Vector2 target, Vector2 currentVelocity, float force, float speed, bool arrival = false, float slowingRadius = 0.0f, Vector2? arrivalTarget = null) {

        Vector2 velocity = Seek(source, target, currentVelocity, speed, arrival, slowingRadius, arrivalTarget);

        return ApplySteering(velocity, currentVelocity, force, speed);
    }

    /// <summary>
    /// Returns a steering change, not a velocity: desired velocity minus currentVelocity. With
    /// arrival, the desired speed shrinks linearly inside slowingRadius, measured to arrivalTarget
    /// when given: distance 1, radius 4 and speed 8 give a desired speed of 2.
    /// </summary>
    public static Vector2 Seek(Vector2 source, Vector2 target, Vector2 currentVelocity, float speed, bool arrival = false, float slowingRadius = 0.0f, Vector2? arrivalTarget = null) {
        var velocity = target - source;

        velocity = velocity.normalized * speed;
        if (arrival) {

            float targetDist = 0.0f;
            if (arrivalTarget.HasValue) {
                targetDist = (arrivalTarget.Value - source).magnitude;
            } else {
                targetDist = (target - source).magnitude;
            }

            if (targetDist < slowingRadius) {

                velocity *= targetDist / (slowingRadius);
            }
        }

        var steering = velocity - currentVelocity;

        return steering;
    }

    /// <summary>
    /// Probes points at the full and half look-ahead along the current heading; if either lies
    /// within distanceFromObstacle of target, pushes from target toward the far probe with
    /// magnitude force. A zero velocity puts both probes at source.
    /// </summary>
    public static Vector2 AvoidTarget(Vector2 source, Vector2 target, Vector2 currentVelocity, float maxAheadSee, float distanceFromObstacle, float force) {
        Vector2 steering = Vector2.zero;

        Vector2 ahead = source + currentVelocity.normalized * maxAheadSee;
        Vector2 ahead2 = source + currentVelocity.normalized * maxAheadSee / 2;

        if (Vector2.Distance(ahead, target) <= distanceFromObstacle || Vector2.Distance(ahead2, target) <= distanceFromObstacle) {

            steering = (ahead - target).normalized * force;
        }

        return steering;
    }

    /// <summary>
    /// Clamps steering to force, adds it to currentVelocity and clamps the sum to speed, returning
    /// the new velocity. Current (3, 0), steering (0, 10), force 2, speed 3: steering becomes (0,
    /// 2), the sum (3, 2) has length 3.6 and is scaled back to 3.
    /// </summary>
    public static Vector2 ApplySteering(Vector2 steering, Vector2 currentVelocity, float force, float speed) {

        steering = Vector2.ClampMagnitude(steering, force);

        steering = Vector2.ClampMagnitude(currentVelocity + steering, speed);

        return steering;
    }

    // Array

    public static void Shuffle<T>(this T[] array) {
        // Fisher-Yates shuffle in place: each pass picks a slot from the unshuffled front and
        // swaps it into the last unshuffled position.
        var random = new System.Random();
        int length = array.Length;
        while (length > 1) {
            int i = random.Next(length--);
            T temp = array[length];
            array[length] = array[i];
            array[i] = temp;
        }
    }

    // ALEATORIO
    public static Vector2 RandomPositionArroundCenter(Vector2 center, float minDistance, float maxDistance) {
        float _minDistance = minDistance;
        // insideUnitSphere is cut to x and y, and points closer than minDistance are redrawn; when
        // minDistance equals maxDistance no redraw happens.
        Vector2 randomPos = (Vector2)Random.insideUnitSphere * maxDistance + center;

        while (Vector2.Distance(center, randomPos) < _minDistance && _minDistance != maxDistance) {
            randomPos = (Vector2)Random.insideUnitSphere * maxDistance + center;
        }

        return randomPos;
    }

    // Viewing Direction
    public static Vector2 GetViewingDirectionVector(this ViewingDirections viewDirection) {
        // Diagonals are not normalized and have length about 1.41.
        switch (viewDirection) {
            case ViewingDirections.Down: return Vector2.down;
            case ViewingDirections.Left: return Vector2.left;
            case ViewingDirections.Right: return Vector2.right;
            case ViewingDirections.Up: return Vector2.up;
            case ViewingDirections.UpLeft: return new Vector2(-1, 1);
            case ViewingDirections.UpRight: return new Vector2(1, 1);
            case ViewingDirections.DownLeft: return new Vector2(-1, -1);
            case ViewingDirections.DownRight: return new Vector2(1, -1);
            default: return Vector2.zero;
        }
    }

    /// <summary>
    /// This mapping differs from the eight-way enum: DownRight gives (-1, 1) and UpLeft gives (1,
    /// -1).
    /// </summary>
    public static Vector2 GetViewingDirectionVector(ViewingDirections3_4 viewDirection) {
        switch (viewDirection) {
            case ViewingDirections3_4.DownLeft: return new Vector2(-1, -1);
            case ViewingDirections3_4.DownRight: return new Vector2(-1, 1);
            case ViewingDirections3_4.UpLeft: return new Vector2(1, -1);
            case ViewingDirections3_4.UpRight: return new Vector2(1, 1);
            default: return Vector2.zero;
        }
    }

    /// <summary>
    /// Samples the collider's axis-aligned bounds, not its shape, so a circle or polygon collider
    /// can yield a point outside itself. x and y come from two independent unit-circle draws scaled
    /// by the extents; zero extents throw.
    /// </summary>
    public static Vector2 GetRandomPosition(Collider2D area) {
        Bounds bounds = area.bounds;
        if (area.bounds.extents == Vector3.zero) {
            throw new System.Exception("Extends  es 0");
        }
        Vector2 currentPostion = area.bounds.extents.x * Random.insideUnitCircle;
        currentPostion.y = area.bounds.extents.y * Random.insideUnitCircle.y;

        return area.bounds.center.ToVector2() + currentPostion;
    }

    /// <summary>
    /// Listeners are added before Play so the events are caught; the cutscene state is set right
    /// after Play, and the local handler, registered before onCinematicEnded, returns GameManager
    /// to Playing when the cinematic finishes.
    /// </summary>
    public static void PlayCinematicsWithEvents(ProCamera2DCinematics cinematic, System.Action onCinematicReachedTarget, System.Action onCinematicEnded = null, GameManager.States stateDuringCutscene = GameManager.States.InGameCutscene) {
        cinematic.OnCinematicTargetReached.AddListener((i) => {
            onCinematicReachedTarget();
        });
        cinematic.OnCinematicFinished.AddListener(HandleOnCinematicEnded);

        if (onCinematicEnded != null) {
            cinematic.OnCinematicFinished.AddListener(() => {
                onCinematicEnded();
            });
        }

        cinematic.Play();
        GameManager.ChangeState(stateDuringCutscene);

        void HandleOnCinematicEnded() {
            GameManager.ChangeState(GameManager.States.Playing);
        }
    }
}

/// <summary>
/// Counts down only on frames where predicate returns true, so time is paused while it is false: 1
/// s with the predicate true on every other frame lasts about 2 s. A zero or negative duration ends
/// at the first check.
/// </summary>
public class WaitForSecondsWhile : CustomYieldInstruction {
    float _seconds;
    System.Func<bool> _predicate;

    public WaitForSecondsWhile(float seconds, System.Func<bool> predicate) {
        this._seconds = seconds;
        this._predicate = predicate;
    }

    public override bool keepWaiting {
        get {
            var value = _predicate();
            if (value) {
                _seconds = _seconds - Time.deltaTime;
            }
            return _seconds > 0;
        }
    }
}

/// <summary>
/// Scaled-time countdown that runs action during the check that ends the wait.
/// </summary>
public class WaitForSecondsWithAction : CustomYieldInstruction {
    float _time;
    System.Action _action;
    public WaitForSecondsWithAction(float time, System.Action after) {
        _time = time;
        _action = after;
    }
    public override bool keepWaiting {
        get {
            _time -= Time.deltaTime;
            var value = _time > 0;
            if (!value && _action != null)
                _action();
            return value;
        }
    }
}

/// <summary>
/// The deadline is fixed at construction in unscaled time, so time between creating the instruction
/// and yielding it already counts, and timeScale has no effect.
/// </summary>
public class WaitForSecondsRealtimeWithAction : CustomYieldInstruction {
    float _time;
    System.Action _action;
    public WaitForSecondsRealtimeWithAction(float time, System.Action after) {
        _time = Time.realtimeSinceStartup + time;
        _action = after;
    }
    public override bool keepWaiting {
        get {
            var value = Time.realtimeSinceStartup < _time;

            if (!value && _action != null) {
                _action();
            }

            return value;
        }
    }
}

/// <summary>
/// Runs action during the first check where predicate is true, then ends the wait.
/// </summary>
public class WaitUntilWithAction : CustomYieldInstruction {
    System.Func<bool> _predicate;
    System.Action _action;
    public WaitUntilWithAction(System.Func<bool> predicate, System.Action after) {
        _predicate = predicate;
        _action = after;
    }
    public override bool keepWaiting {
        get {
            var value = _predicate();
            if (value && _action != null)
                _action();
            return !value;
        }
    }
}
