/*
 * Chains its item sockets in list order and, once every socket is filled, fires its activables,
 * either directly or through a camera cinematic. InitPlatform marks the platform active and starts
 * its animation. Next arms the socket at index and hands it Next as its OnFinish, so each finished
 * socket arms the following one until index equals the list count and ActiveActivables runs. The
 * active flag, the launched flag and the index are saved and restored under UniqueID.
 */
using UnityEngine;
using System.Collections.Generic;
using CrossingSouls.SaveSystem;
using VoxelBusters.RuntimeSerialization;

namespace CrossingSouls.HazardsV2
{

    [RuntimeSerializable(false, false)]
    public class MainPlatformActivator : Activator,IRuntimeSerializable
    {
        //Items: Orden[1,2,3,...n], Siendo el array ordenado
        public List<ItemPlatformActivator> itemsToActivate;

        /*Audio*/
        [Header("Audio")]
        public AudioClip onActived;
        private AudioSource _audioSource;
        private ItemPlatformActivator _currentItem;
        /// <summary>
        /// This counts the sockets armed so far, so the socket armed most recently is at index - 1.
        /// </summary>
        private int index;
        private Animator _animator;
        /// <summary>
        /// This keeps Next from launching the activables more than once.
        /// </summary>
        private bool _isLauch;
        [UniqueIdentifier]
        [SerializeField]
        private string _uniqueID;

        #region MonoBehaviour Methods

        void Awake()
        {
            SerializedManager.Add(UniqueID, this);
            
            _animator = GetComponent(typeof(Animator)) as Animator;
            _audioSource = GetComponent(typeof(AudioSource)) as AudioSource;
        }
        #endregion

        public void InitPlatform()
        {
            isActive = true;
            _animator.SetTrigger("InitPlatform");
        }

        private void Next()
        {
            // With 3 sockets, successive calls arm sockets 0, 1 and 2, leaving index at 3. The
            // next call, from socket 2's OnFinish, finds 3 == Count and launches.
            if (itemsToActivate.Count == index && !_isLauch)
            {
                _isLauch = true;
                ActiveActivables();
            }
            else
            {
                _audioSource.Stop();
                _audioSource.clip = onActived;
                _audioSource.Play();
                _currentItem = itemsToActivate[index];
                index++;
                // OnFinish is assigned, not added to, so each socket holds only this callback.
                _currentItem.OnFinish = Next;
                _currentItem.InitItem();
            }
        }


        public override void ActiveActivables()
        {
            isActive = true;

            // With a cinematic, each group fires when the camera reaches its target. Without one,
            // every non-null activable fires at once.
            if (checkActivators)
            {

                if (cinematicActivable.cinematic != null)
                {
                    // The handlers are kept in locals so the finish handler can unsubscribe
                    // itself, the start handler and every per-target handler.
                    UnityEngine.Events.UnityAction onStarted = null;
                    UnityEngine.Events.UnityAction onFinished = null;
                    var onTargetReached = new List<UnityEngine.Events.UnityAction<int>>();

                    cinematicActivable.cinematic.OnCinematicStarted.AddListener(onStarted = () =>
                    {
                        GameManager.ChangeState(GameManager.States.InGameCutscene);
                    });
          
                    cinematicActivable.cinematic.OnCinematicFinished.AddListener(onFinished = () =>
                    {
                        cinematicActivable.cinematic.OnCinematicStarted.RemoveListener(onStarted);
                        cinematicActivable.cinematic.OnCinematicFinished.RemoveListener(onFinished);
                        onTargetReached.ForEach((r) => cinematicActivable.cinematic.OnCinematicTargetReached.RemoveListener(r));
                        GameManager.ChangeState(GameManager.States.Playing);
                    }
                    );

                    foreach (var item in cinematicActivable.activableObjects)
                    {
                        // One camera target is copied per activable group and appended to the
                        // cinematic's target list.
                        Com.LuisPedroFonseca.ProCamera2D.CinematicTarget ct = new Com.LuisPedroFonseca.ProCamera2D.CinematicTarget
                        {
                            TargetTransform = item.target.TargetTransform,
                            EaseInDuration = item.target.EaseInDuration,
                            HoldDuration = item.target.HoldDuration,
                            EaseType = item.target.EaseType
                        };

                        cinematicActivable.cinematic.CinematicTargets.Add(ct);

                        // The list is copied now, so the callback fires the activables as they are
                        // at this moment.
                        var _activables = new List<Activable>(item.activables);

                        UnityEngine.Events.UnityAction<int> onReached = null;
                        cinematicActivable.cinematic.OnCinematicTargetReached.AddListener(onReached = (i) =>
                        {
                            // The reached event passes a target index. Comparing it with
                            // IndexOf(ct) matches only this group's own target.
                            if (i == cinematicActivable.cinematic.CinematicTargets.IndexOf(ct))
                            {
                                _activables.ForEach(x => { x.Active(); });
                            }
                        });
                        onTargetReached.Add(onReached);
                    }

                    cinematicActivable.cinematic.Play();
                }
                else
                {
                    cinematicActivable.activableObjects.ForEach(x =>
                    {
                        x.activables.ForEach(y => 
                        {
                            if (y != null)
                            {
                                y.Active();
                            }
                        });
                    });
                }
            }

            // The base call runs whether or not checkActivators is set.
            base.ActiveActivables();
        }

        /// <summary>
        /// Deactivation does nothing for this platform.
        /// </summary>
        public override void DisableActivables()
        {
        }

        #region SerializerSystem
        public string UniqueID
        {
            get
            {
                return _uniqueID;
            }
        }

        public void WriteSerializationData(RuntimeSerializationInfo _info)
        {
            _info.AddValue("_isActive", isActive);
            _info.AddValue("_isLaunch", _isLauch);

            // The index is written only when the platform is active, which matches the condition
            // ReadSerializationData uses before reading it.
            if (isActive)
            {
                _info.AddValue("_index", index);
            }    
        }

        public object ReadSerializationData(RuntimeSerializationInfo _info)
        {
            isActive = _info.GetValue<bool>("_isActive");
            _isLauch = _info.GetValue<bool>("_isLaunch");

            if (isActive)
            {
                // Normalized time 1 jumps to the end of PlatformIdle before InitPlatform is
                // triggered.
                _animator.Play("PlatformIdle",-1,1);
                _animator.SetTrigger("InitPlatform");
                index = _info.GetValue<int>("_index");
                // Sockets before index - 1 are marked used. For example, with index 2 and 3
                // sockets, socket 0 is restored and socket 1 is re-armed.
                for (int i = 0; i < index - 1; i++)
                {
                    itemsToActivate[i].RestoreItem();
                }
                if (index == 0) return this; // Saved before the first item was armed: the "InitPlatform" animation event arms it.
                _currentItem = itemsToActivate[index-1];
                _currentItem.OnFinish = Next;
                // With index 3 of 3 and already launched, socket 2 is only restored. If not yet
                // launched, it is re-armed, and finishing it calls Next, which then launches.
                if (index != itemsToActivate.Count || !_isLauch)
                {
                    _currentItem.InitItem();
                }
                else
                {
                    _currentItem.RestoreItem();
                }
            }
            return this;
        }
        #endregion
    }
}
