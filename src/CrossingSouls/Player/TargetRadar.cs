/*
 * Tracks targetable objects that enter this object's 2D trigger, keeps those on the player's
 * shadow level as available, and picks one as the current target when aimed, showing pooled HUD
 * markers and playing sounds. Trigger callbacks build Target wrappers in _potentialTargets. While
 * the radar is on, CheckIfAvailableTarget filters them into _availableTargets, and AimRadar ranks
 * those by priority and announces the choice through the CurrentTarget setter. Trigger events that
 * arrive while AimRadar runs are queued and replayed by Update. Init must run before triggers or
 * Update, since it creates the lists, queues and HUD pool.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace CrossingSouls.Player
{
    public class TargetRadar : MonoBehaviour
    {
        /// <summary>
        /// Wraps an ITargetable with its world position, HUD marker and sort priority; equality is
        /// based on the world position, so two wrappers of the same object match in list lookups
        /// and with ==.
        /// </summary>
        public class Target : System.IEquatable<Target>
        {
            /// <summary>
            /// Upper bound of the range passed to Utils.Normalize01 when scoring distance.
            /// </summary>
            const float radarRadius = 6f;

            public delegate void TargetDelegate(Target target);
            public event TargetDelegate OnTargetDestroyed;

            public ObjectWorldPosition worldPosition;
            public TargetHud hud;
            public bool UnableToTarget { get { return _iTargetable.UnableToTarget; } }

            ITargetable _iTargetable;

            public float priority;
            float _typePoints;
            float _distancePoints;

            ITargetable targetable;

            public Target(ITargetable targetable)
            {
                _iTargetable = targetable;
                worldPosition = targetable.WorldPosition;
                this.targetable = targetable;
                // Type points: an object tagged Enemy scores 0 and anything else 1, so with equal
                // distance points an enemy sorts ahead of any other target.
                _typePoints = worldPosition.transform.tag == "Enemy" ? 0f : 1f;
                // The subscription lasts until Desuscribe is called, so every path that drops a
                // target must call it or the targetable keeps calling this wrapper.
                this.targetable.UpdateStatus += OnUpdateStatusHandler;
            }

            /// <summary>
            /// Any UpdateStatus raised by the targetable, whatever its argument, is forwarded as
            /// OnTargetDestroyed for this wrapper.
            /// </summary>
            void OnUpdateStatusHandler(ObjectWorldPosition worldPosition)
            {
                if(OnTargetDestroyed!=null)
                    OnTargetDestroyed(this);
            }

            public void Desuscribe()
            {
                targetable.UpdateStatus -= OnUpdateStatusHandler;
            }

            /// <summary>
            /// Also recomputes priority as type points plus normalized distance, which AimRadar
            /// needs before sorting. The distance is measured to the HUD marker's position, so hud
            /// must be set before this is called.
            /// </summary>
            public float GetDistanceToTarget(Vector2 origin)
            {
                float measure = Vector2.Distance(origin, hud.transform.position);
                _distancePoints = Utils.Normalize01(measure, 0f, radarRadius);
                priority = _typePoints + _distancePoints;
                return measure;
            }

            /// <summary>
            /// Unlike GetDistanceToTarget, this uses the tracked world position rather than the HUD
            /// marker.
            /// </summary>
            public Vector2 GetDirectionToTarget(Vector2 origin)
            {
                return (worldPosition.CurrentPosition - origin).normalized;
            }

            /// <summary>
            /// List.Contains and Remove reach this through IEquatable; a wrapper never equals one
            /// whose world position is null.
            /// </summary>
            public bool Equals(Target other)
            {
                if (other.worldPosition == null)
                    return false;

                return GetHashCode() == other.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                if (obj == null) return false;
                if (object.ReferenceEquals(this, obj))
                    return true;
                if ((obj.GetType() != typeof(Target)))
                    return false;
                Target other = (Target)obj;
                return worldPosition == other.worldPosition;
            }

            public override int GetHashCode()
            {
                return worldPosition.GetHashCode();
            }

            /// <summary>
            /// Casting to object keeps the null checks from recursing into this operator; two nulls
            /// are equal, while one null and one non-null are not.
            /// </summary>
            public static bool operator ==(Target t1, Target t2)
            {
                if ((object)t1 == null || (object)t2 == null)
                    return object.Equals(t1, t2);

                return (t1.worldPosition == t2.worldPosition);
            }
            public static bool operator !=(Target t1, Target t2)
            {
                return !(t1 == t2);
            }
        }

        public delegate void EnemyRadarDelegate(Target target);
        public event EnemyRadarDelegate OnNewCurrentTarget;
        /// <summary>
        /// True while the radar is switched on; only ToggleRadar sets it.
        /// </summary>
        public bool Status { get; private set; }
        public LayerMask targetableLayers;

        [SerializeField] GameObject targetHudPrefab;
        [SerializeField] GameObject radarHud;

        [SerializeField]
        [Header("SFX")]
        AudioClip onOffAudioClip;
        [SerializeField] AudioClip enemySpottedAudioClip;

        RealmPlayer _realmPlayer;
        AudioSource _audioSource;

        List<Target> _potentialTargets;
        List<Target> _availableTargets;
        /// <summary>
        /// Trigger colliders that enter or exit while AimRadar is running are parked here and
        /// replayed by Update once it finishes.
        /// </summary>
        Queue<Collider2D> _exitsWhileAiming, _entersWhileAiming;

        Transform _targetHUDPool;

        Target _currentTarget;
        public Target CurrentTarget
        {
            get { return _currentTarget; }
            // The event fires before the field changes, so handlers receive the new target as an
            // argument while CurrentTarget still returns the old one; assigning null also fires
            // it.
            private set
            {
                if (OnNewCurrentTarget != null)
                    OnNewCurrentTarget(value);

                _currentTarget = value;
            }
        }
        bool _aiming;

        /// <summary>
        /// Creates the collections and a child "TargetHUDPool" holding 20 inactive HUD instances;
        /// GetTargetHudFromPool adds more on demand.
        /// </summary>
        public void Init()
        {
            _potentialTargets = new List<Target>();
            _availableTargets = new List<Target>();
            _entersWhileAiming = new Queue<Collider2D>();
            _exitsWhileAiming = new Queue<Collider2D>();
            _targetHUDPool = new GameObject("TargetHUDPool").transform;
            _targetHUDPool.SetParent(transform);
            _targetHUDPool.localPosition = Vector3.zero;

            for (int i = 0; i < 20; i++)
            {
                CreateAndPoolPrefab(targetHudPrefab, _targetHUDPool);
            }
        }

        // Use this for initialization
        void Awake()
        {

            _realmPlayer = GetComponentInParent(typeof(RealmPlayer)) as RealmPlayer;
            _audioSource = GetComponent(typeof(AudioSource)) as AudioSource;
            radarHud.SetActive(false);
        }

        private void OnEnable()
        {
            // Removing before adding keeps exactly one subscription when the object is enabled
            // repeatedly.
            _realmPlayer.PlayerWorldPosition.OnObjectShadowLevelChanged -= OnPlayerShadowLevelChangedHandler;
            _realmPlayer.PlayerWorldPosition.OnObjectShadowLevelChanged += OnPlayerShadowLevelChangedHandler;
            // The lists are null until Init runs. After that, each enable drops every tracked
            // target and its subscriptions, so targets are found again only through new trigger
            // entries.
            if (_potentialTargets != null)
            {
                LoopOverTargets(ref _potentialTargets, (target) =>
                {
                    target.OnTargetDestroyed -= OnTargetDestroyedHandler;
                    target.Desuscribe();
                });
                _potentialTargets.Clear();
            }
            if (_availableTargets != null)
                _availableTargets.Clear();
        }

        private void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

            // Deferred enters are replayed before exits, so an object that entered and left during
            // one aim ends up removed.
            if (!_aiming)
            {
                if (_entersWhileAiming.Count > 0)
                {
                    while (_entersWhileAiming.Count > 0)
                    {
                        OnTriggerEnter2D(_entersWhileAiming.Dequeue());
                    }
                }
                if (_exitsWhileAiming.Count > 0)
                {
                    while (_exitsWhileAiming.Count > 0)
                    {
                        OnTriggerExit2D(_exitsWhileAiming.Dequeue());
                    }
                }
            }

        }

        private void OnDisable()
        {
            _realmPlayer.PlayerWorldPosition.OnObjectShadowLevelChanged -= OnPlayerShadowLevelChangedHandler;

            if (Status)
                ToggleRadar(false);
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            // The layer filter runs first so that non-targetable colliders are never queued.
            if (!Utils.IsInLayer(other, targetableLayers))
                return;

            if (_aiming)
            {
                _entersWhileAiming.Enqueue(other);
                return;
            }

            // Several colliders under one ObjectWorldPosition map to a single Target, so a second
            // collider's entry reuses the existing wrapper.
            Target newTarget = _potentialTargets.Find(target => target.worldPosition == other.GetComponentInParent(typeof(ObjectWorldPosition)) as ObjectWorldPosition);
            if (newTarget == null)
            {
                ITargetable targetable = other.GetComponentInParent(typeof(ITargetable)) as ITargetable;
                // Colliders with no ITargetable among their parents are ignored.
                if (targetable == null)
                    return;
                newTarget = new Target(targetable);
                newTarget.OnTargetDestroyed -= OnTargetDestroyedHandler;
                newTarget.OnTargetDestroyed += OnTargetDestroyedHandler;
                _potentialTargets.Add(newTarget);
            }

            if (Status)
            {
                CheckIfAvailableTarget(newTarget);
                // Only the first available target is selected automatically; later ones wait for
                // AimRadar to rank them.
                if (_availableTargets.Count == 1 && CurrentTarget == null)
                {
                    CurrentTarget = _availableTargets[0];
                    UpdateHUD(CurrentTarget, 1);
                }
            }
        }

        void OnTriggerExit2D(Collider2D other)
        {
            if (!Utils.IsInLayer(other, targetableLayers))
                return;

            if (_aiming)
            {
                _exitsWhileAiming.Enqueue(other);
                return;
            }

            // Exiting with any one collider removes the whole target from tracking.
            Target target = _potentialTargets.Find(t => t.worldPosition == other.GetComponentInParent(typeof(ObjectWorldPosition)) as ObjectWorldPosition);
            if (target != null)
                RemoveTarget(target);
        }

        public void ToggleRadar(bool status)
        {

            // The on/off sound plays only on a real change, so repeated calls with the same status
            // stay silent.
            if (Status != status)
            {
                _audioSource.clip = onOffAudioClip;
                _audioSource.Play();
            }

            Status = status;

            if (status)
            {
                // Killing running tweens keeps a pending hide tween from deactivating the HUD
                // after it has just been shown again.
                radarHud.transform.DOKill();
                radarHud.transform.localScale = Vector3.zero;
                radarHud.SetActive(true);

                radarHud.transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBounce);
                LoopOverTargets(ref _potentialTargets, (target) =>
                {
                    CheckIfAvailableTarget(target);
                });
                // Status is already true here, so AimRadar ranks targets instead of toggling
                // again.
                AimRadar(Vector2.zero);

            }
            else
            {
                radarHud.transform.DOScale(Vector3.zero, 0.25f).SetEase(Ease.InBounce).OnComplete(() =>
                {
                    radarHud.SetActive(false);
                });

                // Only markers of available targets are hidden; potential targets stay tracked
                // while the radar is off.
                LoopOverTargets(ref _availableTargets, (target) =>
                {
                    DisableHUD(target);
                });

                if (_availableTargets.Count > 0)
                    _availableTargets.Clear();

                CurrentTarget = null;
            }
        }

        public void AimRadar(Vector2 viewDirection)
        {
            // When the radar is off, this only switches it on, and ToggleRadar then calls back
            // into AimRadar to do the ranking.
            if (!Status)
            {
                ToggleRadar(true);
                return;
            }

            // Clearing first means every new selection raises OnNewCurrentTarget, even when the
            // same target wins again.
            CurrentTarget = null;
            _aiming = true;

            LoopOverTargets(ref _availableTargets, (target) =>
            {
                target.GetDistanceToTarget(_realmPlayer.PlayerWorldPosition.CurrentPosition);
            });

            // The sort is ascending, so the lowest priority value wins: type points first, then
            // lower distance points.
            _availableTargets.Sort((Target x, Target y) =>
            {
                return x.priority.CompareTo(y.priority);
            });

            // With no available targets, CurrentTarget stays null.
            if (_availableTargets.Count > 0f)
                CurrentTarget = _availableTargets[0];

            LoopOverTargets(ref _availableTargets, (target) =>
            {

                // The chosen target gets the current marker and the spotted sound; every other
                // target reverts to the available marker.
                if (target == CurrentTarget)
                    UpdateHUD(CurrentTarget, 1);
                else
                    UpdateHUD(target, 0);
            });

            _aiming = false;
        }


        /// <summary>
        /// The loop re-reads Count on each pass, so the action must not add or remove list entries.
        /// </summary>
        void LoopOverTargets(ref List<Target> list, System.Action<Target> action)
        {
            for (int i = 0; i < list.Count; i++)
            {
                action(list[i]);
            }
        }

        /// <summary>
        /// Targets flagged UnableToTarget are left as they are, neither added nor removed.
        /// Otherwise a target is available when it is on the player's shadow level, and markers
        /// change only while the radar is on.
        /// </summary>
        void CheckIfAvailableTarget(Target target)
        {
            if (target.UnableToTarget)
                return;

            if (target.worldPosition.ShadowLevel == _realmPlayer.PlayerWorldPosition.ShadowLevel)
            {
                if (!_availableTargets.Contains(target))
                {
                    _availableTargets.Add(target);
                    if (Status)
                        UpdateHUD(target, 0);
                }
            }
            else if (_availableTargets.Contains(target))
            {
                _availableTargets.Remove(target);
                if (Status)
                    DisableHUD(target);
            }
        }

        private void CheckIfCurrentTarget(Target target, Vector2 viewDirection, ref float measure)
        {

            if (viewDirection != Vector2.zero)
            {
                Vector2 directionToTarget = (target.worldPosition.CurrentPosition - _realmPlayer.PlayerWorldPosition.CurrentPosition).normalized;
                float newMeasure = Vector2.Dot(viewDirection, directionToTarget);
                if (newMeasure >= measure && newMeasure <= 1)
                {
                    measure = newMeasure;
                    CurrentTarget = target;
                }
        }
    }

    /// <summary>
    /// The instance is placed at the origin, parented to the pool, zeroed locally and deactivated.
    /// </summary>
    void CreateAndPoolPrefab(GameObject prefab, Transform pool)
{
    var obj = Instantiate(prefab, Vector3.zero, Quaternion.identity);
    obj.transform.SetParent(pool);
    obj.transform.localPosition = Vector3.zero;
    obj.SetActive(false);
}

/// <summary>
/// Returns the first pool child that has a TargetHud; when none does, it adds a new instance and
/// searches again.
/// </summary>
TargetHud GetTargetHudFromPool() {

    for (int i = 0; i < _targetHUDPool.childCount; i++)
    {
        var target = _targetHUDPool.GetChild(i).GetComponent(typeof(TargetHud)) as TargetHud;
        if (target != null)
            return target;
    }

    CreateAndPoolPrefab(targetHudPrefab, _targetHUDPool);


    return GetTargetHudFromPool();
}

/// <summary>
/// A target without a marker first takes one from the pool. Mode 0 shows the available marker; any
/// other value shows the current marker and plays the spotted sound.
/// </summary>
void UpdateHUD(Target target, int mode)
{
    if (target.hud == null)
        GetTargetHudFromPool().AttachToTarget(target);

    if (mode == 0)
        target.hud.SetAvailable();
    else
    {
        target.hud.SetCurrent();
        _audioSource.clip = enemySpottedAudioClip;
        _audioSource.Play();
    }
}
/// <summary>
/// The marker is moved back under the pool transform at its origin before being detached from the
/// target.
/// </summary>
void DisableHUD(Target target) {
    if (target.hud != null)
    {
        target.hud.transform.SetParent(_targetHUDPool);
        target.hud.transform.localPosition = Vector3.zero;
        target.hud.RemoveFromTarget(target);
    }
}

/// <summary>
/// Unsubscribes both events and forgets the target. While the radar is on, if the target was
/// current and others remain, it re-aims to pick a replacement.
/// </summary>
private void RemoveTarget(Target target)
{
    target.OnTargetDestroyed -= OnTargetDestroyedHandler;
    target.Desuscribe();
    if (_potentialTargets.Contains(target))
        _potentialTargets.Remove(target);
    if (Status)
    {
        if (_availableTargets.Contains(target))
            _availableTargets.Remove(target);
        DisableHUD(target);
        if (CurrentTarget == target)
        {
            CurrentTarget = null;
            if (_availableTargets.Count > 0)
                AimRadar(Vector2.zero);
        }
    }

}
/// <summary>
/// A change of the player's shadow level changes which targets are available, so every potential
/// target is re-checked and the radar re-aimed; nothing happens while the radar is off.
/// </summary>
void OnPlayerShadowLevelChangedHandler(int newLevel)
{
    if (Status)
    {
        CurrentTarget = null;
        LoopOverTargets(ref _potentialTargets, (target) =>
        {
            CheckIfAvailableTarget(target);
        });
        AimRadar(Vector2.zero);
    }
}

void OnTargetDestroyedHandler(Target target)
{
    // A target that is no longer tracked is ignored, so repeated notifications are harmless.
    Target targetToRemove = _potentialTargets.Find(t => t.worldPosition == target.worldPosition);
    if (targetToRemove == null)
        return;
    RemoveTarget(targetToRemove);
}
}
}
