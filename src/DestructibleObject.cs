/*
 * A breakable scene object that counts hits and plays an animation state, sound and debris for
 * each hit. On the last hit it freezes the game, spawns an effect and switches off its areas.
 * TakeDamage filters an attack and passes it to HandleDamage, which raises the hit count, feeds it
 * to UpdateSprite, PlayDamageSound and InstantiateDebris, and calls Destroy at the limit. Destroy
 * hands FreezeGame a callback that spawns the destroy effect and runs PassThrough, which raises
 * the events and requests a pathfinding grid update over the collider bounds read in Awake. The
 * hit count is saved and restored through the runtime serialization interface.
 */
using System;
using System.Collections.Generic;
using CrossingSouls;
using CrossingSouls.Combat;
using CrossingSouls.SaveSystem;
using UnityEngine;
using VoxelBusters.RuntimeSerialization;

using Telnoro.PathFinding.Core;

[RuntimeSerializable]
public class DestructibleObject : MonoBehaviour, IDestructible, ITargetable, IRuntimeSerializable
{
	[SerializeField]
	[Header ("Setup")]
	protected int hitsToDestroy;
	[SerializeField]
	protected GameManager.FreezeTemplates destroyFreezeTime;
	[SerializeField]
	protected float								freezeDelayTime;

	[Header ("Audio")]
	[SerializeField]
	protected AudioClip 						damageAudioClip;
	[SerializeField]
	protected AudioClip 						destroyAudioClip;

	[Header("Fxs")]
	[SerializeField]
	protected GameObject 						destroyFxPrefab;
	[SerializeField]
	protected float								dissapearTime = 1f;

	/// <summary>
	/// One entry per hit number: hitDebris[0] spawns on the first hit, hitDebris[1] on the second,
	/// and so on.
	/// </summary>
	[Serializable]
	protected class HitDebris
	{
		public GameObject[] debris;

		public void Pool(int count)
		{
			foreach (GameObject debrisPrefab in debris)
			{
				Singleton<PrefabPoolingManager>.Instance.CreatePool(debrisPrefab, count); 
			}
		}
	}
	[SerializeField]
	protected HitDebris[] hitDebris;

	protected Animator				_animator;
	protected AudioSource 			_audioSourceFX;
	protected ObjectWorldPosition 	_worldPosition;
	/// <summary>
	/// Attacks already applied, capped at three, so the same AttackInfo cannot damage the object
	/// twice in a row.
	/// </summary>
	protected List<AttackInfo> 		_hits;
	protected int 					_hitsReceived;
	protected Material				_material;
	protected Collider2D 			_collider2D;
	protected Bounds				_bounds;

	public event Action<ObjectWorldPosition> OnDestroy;



	// Unique ID per object (Useful for Save!)
	[SerializeField]
	[UniqueIdentifier]
	private string _uniqueID;
	

	protected virtual void Awake()
	{
		// Register serialized identifier to adding list
		CrossingSouls.SaveSystem.SerializedManager.Add(UniqueID, this);

		_animator = (Animator) GetComponent(typeof(Animator));
		// Requires a child at SFX/Audio FX with an AudioSource, and a child named Collider with a
		// Collider2D.
		_audioSourceFX = ((Transform) transform.Find("SFX/Audio FX")).GetComponent(typeof(AudioSource)) as AudioSource;
		_worldPosition = (ObjectWorldPosition) GetComponent(typeof(ObjectWorldPosition));

		_collider2D = transform.FindChild("Collider").GetComponent<Collider2D>();
		// The bounds are read once here and reused for the grid update when the object breaks.
		_bounds = _collider2D.bounds;
		_hits = new List<AttackInfo>(hitsToDestroy);
	}

	protected virtual void Start()
	{
		//Cria as pools de objetos para instanciar os prefabs
		if (destroyFxPrefab != null)
		{
			Singleton<PrefabPoolingManager>.Instance.CreatePool(destroyFxPrefab, 1);
		}

		foreach (HitDebris debrisInfo in hitDebris)
		{
			// Reserves 15 pooled copies of every debris prefab for each hit entry.
			debrisInfo.Pool(15);
		}
	}

	protected virtual void OnEnable()
	{
		// Reading Renderer.material gives this renderer its own material instance, which the flash
		// edits and OnDisable destroys.
		_material = _worldPosition.SpriteRenderer.material;
	}

	protected virtual void OnDisable()
	{
		Destroy(_material); //Destroi pois estamos editando a cor do shader
	}

	public virtual void TakeDamage(AttackInfo attackInfo)
	{
		if (attackInfo.Attacker.CompareTag("Enemy")) return; // Hotfix, Não deve receber dano de inimigos nunca.
		if (attackInfo.Attacker.ShadowLevel != _worldPosition.ShadowLevel) return;
		// A repeated AttackInfo is ignored, and once the count has reached the limit every further
		// hit is ignored too.
		if (_hits.Contains(attackInfo)) return;
		if (_hitsReceived >= hitsToDestroy) return;

		//Limita os golpes que os objetos possuem (Fica igual lógica do Personagens)
		if (_hits.Count == 3)
		{
			_hits.RemoveAt(0);
		}
		_hits.Add(attackInfo);

		HandleDamage(attackInfo);
	}

	protected virtual void HandleDamage(AttackInfo attackInfo)
	{
		if (attackInfo.OnAttackAccepted != null)
		{
			attackInfo.OnAttackAccepted(_worldPosition, attackInfo);
		}

		_hitsReceived++;
		// An unblockable attack from a Bomb-tagged attacker breaks the object at once. With
		// hitsToDestroy 3, the first such hit sets the count to 3.
		if (attackInfo.HitOptions.unblockable && attackInfo.Attacker.CompareTag("Bomb"))
		{
			_hitsReceived = hitsToDestroy;
		}
		UpdateSprite(_hitsReceived);
		PlayDamageSound(_hitsReceived);
		InstantiateDebris(_hitsReceived);
		// The equality test is enough because the count never goes past the limit: TakeDamage
		// drops hits at the limit, and the bomb case sets the count exactly to it.
		if (_hitsReceived == hitsToDestroy)
		{
			Destroy();
		}
		if (attackInfo.OnAttackFinished != null)
		{
			attackInfo.OnAttackFinished(_worldPosition, attackInfo);
		}
	}

	protected virtual void UpdateSprite(int hitNumber)
	{
		Utils.Flash(_material, this);
		// The animator's State integer follows the hit count, and the Destroy trigger fires on the
		// breaking hit.
		_animator.SetInteger("State", hitNumber);
		if (hitNumber == hitsToDestroy)
		{
			_animator.SetTrigger("Destroy");
		}
	}

	protected virtual void PlayDamageSound(int hitNumber)
	{
		if (hitNumber < hitsToDestroy)
		{
			_audioSourceFX.clip = damageAudioClip;
		}
		else
		{
			_audioSourceFX.clip = destroyAudioClip;
			Transform ambientSoundTransform = transform.Find("SFX/Audio Ambient");
			if (ambientSoundTransform != null)
			{
				ambientSoundTransform.GetComponent<AudioSource>().Stop();
			}
		}
		_audioSourceFX.Play();
	}

	protected virtual void InstantiateDebris(int hitNumber)
	{
		// Hit numbers start at 1, so they are shifted to index the array. With two debris entries
		// and hitsToDestroy 3, the third hit spawns no debris.
		hitNumber--;//Start 0
		if (hitDebris.Length > hitNumber)
		{
			for (int i = 0; i < hitDebris[hitNumber].debris.Length; i++)
			{
				Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(hitDebris[hitNumber].debris[i], _worldPosition.ShadowTransform.position, _worldPosition.CurrentLevel);
			}
		}
	}

	public virtual void Destroy()
	{
		// The destroy effect and PassThrough are passed as the callback of FreezeGame, together
		// with the freeze template and delay.
		GameManager.FreezeGame(destroyFreezeTime, freezeDelayTime, () => {
			Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(destroyFxPrefab, _worldPosition.ShadowTransform.position, _worldPosition.ShadowLevel);
			PassThrough();
		});
	}

	// The broken object turns off its areas and shadow, raises its destroy events and frees its tiles in the grid.
	private void PassThrough()
	{
		if(transform.Find("DamageArea")){
			transform.Find("DamageArea").gameObject.SetActive(false);
		}
		if(transform.Find("AttackArea")){
			transform.Find("AttackArea").gameObject.SetActive(false);
		}
		if(transform.Find("Shadow")){
			transform.Find("Shadow").gameObject.SetActive(false);
		}
		EventCalling();

		// Update Pathfinding grid
		UpdateGridRequestManager.RequestUpdateGrid(this.GetHashCode(), _bounds, _worldPosition.ShadowLevel);
	}

	// Useful method to be inherited
	protected void EventCalling()
	{
		// Event Calling
		if (OnDestroy != null)
		{
			OnDestroy(_worldPosition);
		}
		if (UpdateStatus != null)
		{
			UpdateStatus (_worldPosition);
		}

		// Marks the object as no longer targetable once its events have been raised.
		UnableToTarget = true;
	}

	//Anything that needs to know of the object status should be binded in this event
	public event Action<ObjectWorldPosition> UpdateStatus;

	public ObjectWorldPosition WorldPosition
	{
		get
		{
			return _worldPosition;
		}
	}

	public bool UnableToTarget { get; set; }

	public string UniqueID {
		get { return _uniqueID; }
	}


	public void WriteSerializationData(RuntimeSerializationInfo _info)
	{
		// Only the hit count is written.
		_info.AddValue<int>("_hitsReceived", _hitsReceived);
	}

	public object ReadSerializationData(RuntimeSerializationInfo _info)
	{
		_hitsReceived = _info.GetValue<int>("_hitsReceived");

		// Is the object has animator
		if(_animator != null)
		{
			// Below the limit, the object jumps to the end (normalized time 1) of the "State N"
			// clip on layer 0. Otherwise it fires Destroy and runs PassThrough one second later.
			if(_hitsReceived < hitsToDestroy) // State
				_animator.Play("State " + _hitsReceived, 0, 1);
			else // Destroyed
			{
				_animator.SetTrigger("Destroy");

				// Makes the object pass through - Workaround
				StartCoroutine(new WaitForSecondsWithAction(1f, PassThrough));
			}
		}

		return this;
	}
}
