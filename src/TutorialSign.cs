/*
 * A tutorial sign that plays its sound and particles the first time it is enabled. When used, it
 * plays its activation animation and, unless a conversation is already running, switches to the
 * tutorial dialogue UI and starts its conversation. The first-time flag and the active state are
 * saved and restored, so a sign whose intro already played stays quiet after loading.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;
using VoxelBusters.RuntimeSerialization;

[RuntimeSerializable]
public class TutorialSign : CrossingSouls.InteractiveObject {
	[ConversationPopup]
	public string conversation;
	AudioSource _audioSource;
	ParticleSystem _particleSystem;
	Animator _animator;
	
	bool isFirstTime = true;

	protected override void Awake () {

		base.Awake();
		_audioSource = GetComponentInChildren(typeof(AudioSource)) as AudioSource;
		_particleSystem = GetComponentInChildren(typeof(ParticleSystem)) as ParticleSystem;
		_animator = GetComponent(typeof(Animator)) as Animator;
	}

	protected override void OnEnable () {
		base.OnEnable();
		if(isFirstTime){
			isFirstTime = false;
			_audioSource.Play();
			_particleSystem.Play();
		}
	}

	public override void  OnUse () {
		base.OnUse();
		_animator.Play("Tutorial Signal Activate");

		if (!DialogueManager.IsConversationActive) {
			DialogueManager.Instance.GetComponent<DialogueSelector>().Select(DialogueSelector.DialogueUIType.Tutorial);
			DialogueManager.StartConversation(conversation);
		}
	}

	public override object ReadSerializationData(RuntimeSerializationInfo _info)
	    {
	        // If a key is missing it defaults to false, so a save without these keys leaves the
	        // sign inactive with its intro already spent.
	        isFirstTime = _info.GetValue<bool>("_isFirstTime", false);
	        gameObject.SetActive(_info.GetValue<bool>("_isActive", false));
	        return base.ReadSerializationData(_info);
	    }
 
    public override void WriteSerializationData(RuntimeSerializationInfo _info)
    {
       
            base.WriteSerializationData(_info);
 
            _info.AddValue<bool>("_isFirstTime", isFirstTime,false); 
	        _info.AddValue<bool>("_isActive", gameObject.activeSelf,false); 
    }
}
