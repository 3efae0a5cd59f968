/*
 * Shows the Duat realm switch on its object. It listens for RealmManager.OnRealmChanged, drives
 * the Animator's IsDuat flag, plays an on or off clip, and plays a blocked clip on request.
 * RealmManager reads this Animator back to time its switch cooldown.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(AudioSource))]
public class DuatCamera : MonoBehaviour
{
    private Animator _animator;

    private AudioSource _audioSource;

    [Header("Duat Audios")]
    public AudioClip duatOn;
    public AudioClip duatOff;
    public AudioClip onDuatBloqued;


    public Animator Animator
    {
        get { return _animator; }
    }

    void Awake()
    {
        _animator = this.GetComponent(typeof(Animator)) as Animator;
        _audioSource = this.GetComponent(typeof(AudioSource)) as AudioSource;
    }


    //Callbacks Subcription
    void OnEnable()
    {
        // Removing the handler first keeps a re-enable from registering it twice.
        RealmManager.OnRealmChanged -= HandleOnRealmChanged;
        RealmManager.OnRealmChanged += HandleOnRealmChanged;
    }
    void OnDisable()
    {
        RealmManager.OnRealmChanged -= HandleOnRealmChanged;
    }

    void HandleOnRealmChanged(Realms newRealm)
    {
        bool _isDuat = _animator.GetBool("IsDuat");
        bool _inNewRealm = newRealm == Realms.Duat;

        // The event also fires when the realm is set to its current value; returning here leaves
        // the animator and the clip untouched in that case.
        if (_isDuat == _inNewRealm)
        {
            return;
        }

        _animator.SetBool("IsDuat", newRealm == Realms.Duat);

        _audioSource.Stop();
        _audioSource.clip = newRealm == Realms.Duat ? duatOn : duatOff;
        _audioSource.Play();

    }

    public void PlayDuatBloquedClip()
    {
        _audioSource.Stop();
        _audioSource.clip = onDuatBloqued;
        _audioSource.Play();
    }
}
