/*
 * Shows a slide-in prompt for the one interactable that currently owns it, with the input button,
 * localized action text and an optional icon. Interactables compete through ShowNotification, and
 * the owner is kept in _current. The winner gets canInteract set to true and the loser gets false.
 * Ownership is dropped on HideNotification, when the active character changes realm, or when the
 * player manager is disabled. Panel movement runs in a single coroutine tracked by _movePanelTo,
 * and each new slide replaces the one before it.
 */
using CrossingSouls;
using CrossingSouls.Player;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using static CrossingSouls.InputImageController;
using static Utils;
using CrossingSouls.HUD.Notifications;

namespace CrossingSouls.HUD.Notifications
{
	public class ActionNotification : MonoBehaviour
	{
		[SerializeField]
		GameObject	panel = null;
        [SerializeField]
        Image iconImage = null;
        [SerializeField]
		InputImage buttonAction = null;
		[SerializeField]
		Text actionText = null;
        [SerializeField]
        [Space(20)]
        CharactersSprite living;
        [SerializeField]
        CharactersSprite duat;
        [SerializeField]
        [Header("Audio")]
        AudioClip audioClip = null;

        AudioSource _audioSource = null;
        IInteractuable _current = null;
		RectTransform _panelrt = null;
        /// <summary>
        /// Starts as Living; only a change of realm, not a change of character alone, clears the
        /// owner.
        /// </summary>
        Realms _currentPlayerRealm = Realms.Living;
        Coroutine _movePanelTo = null;
        

        void Awake()
		{
			_audioSource = GetComponent(typeof(AudioSource)) as AudioSource;
            _current = null;
			_panelrt = panel.GetComponent<RectTransform>();
		}

        /// <summary>
        /// Removing before adding keeps one subscription per event even if OnEnable runs twice.
        /// </summary>
        void OnEnable()
        {
            PlayerManager.OnPlayerManagerDisabled -= PlayerManager_OnPlayerManagerDisabled;
            PlayerManager.OnPlayerManagerDisabled += PlayerManager_OnPlayerManagerDisabled;

            PlayerManager.OnActiveCharacterChanged -= PlayerManager_OnActiveCharacterChanged;
            PlayerManager.OnActiveCharacterChanged += PlayerManager_OnActiveCharacterChanged;
        }

        void PlayerManager_OnActiveCharacterChanged(CharacterManager newCharacter)
        {
            if(newCharacter.Parent.Realm != _currentPlayerRealm)
            {
                _currentPlayerRealm = newCharacter.Parent.Realm;

                if (_current != null)
                {
                    _current.canInteract = false;
                }
                _current = null;

                // _movePanelTo is only set to null just before being reassigned, so once any slide
                // has run this check passes and the panel slides out.
                if(_movePanelTo!=null)
                    HideNotificationInternal();
            }
        }

        void PlayerManager_OnPlayerManagerDisabled()
        {
            if (_current != null)
            {
                _current.canInteract = false;
            }

            _current = null;

            if (_movePanelTo != null)
                HideNotificationInternal();
        }

        void OnDisable()
        {
            PlayerManager.OnPlayerManagerDisabled -= PlayerManager_OnPlayerManagerDisabled;
            PlayerManager.OnActiveCharacterChanged -= PlayerManager_OnActiveCharacterChanged;
        }

        /// <summary>
        /// Only the current owner can hide the prompt; calls for any other interactable, or for
        /// null, are ignored.
        /// </summary>
        public void HideNotification(IInteractuable obj)
		{
            if (obj == null)
                return;

            if (_current == obj)
			{
				HideNotificationInternal();
				_current.canInteract = false;
				_current = null;
			}
		}

		/// <summary>
		/// Does nothing while the scene is fading. Between two different interactables the higher
		/// priority wins; on a tie the current owner keeps the prompt and the newcomer is marked
		/// unable to interact. If obj already owns the panel, only the button and text are
		/// refreshed, with no slide or sound.
		/// </summary>
		public void ShowNotification(IInteractuable obj, InputImageType action, ActionText text)
        {
            if (GameManager.SceneController.isFading)
                return;

			// The icon is hidden first; the overloads below turn it back on after this call if obj
			// ended up owning the prompt.
			if(iconImage.gameObject.activeInHierarchy)
				iconImage.gameObject.SetActive(false);

            if (_current != null)
			{
				
				if (_current != obj)
				{
					if (_current.priority >= obj.priority)
					{
						obj.canInteract = false;
					}
					else
					{
						_current.canInteract = false;

						_current = obj;
						obj.canInteract = true;

						ShowNotificationInternal(action, text);
					}
				}
				else
				{
					buttonAction.Action = action;
					actionText.font = i18n.GetFont(i18n.LanguageFontEnum.Pixel);
					actionText.text = i18n.GetLocalizedText(i18n.LocalizedDatabaseEnum.Actions, "_" + text.ToString());
                }
            }
			else
			{

                _current = obj;
				obj.canInteract = true;

				ShowNotificationInternal(action, text);
			}	
		}

		public void ShowNotification(IInteractuable obj, InputImageType action, ActionText text, CharacterNames name, Realms realm = Realms.Living)
		{
			ShowNotification(obj, action, text);

			// canInteract is true only if obj owns the prompt after the call above, so a rejected
			// lower-priority caller shows no icon.
			if (obj.canInteract)
			{
                iconImage.gameObject.SetActive(true);
				iconImage.sprite = (realm == Realms.Living ? living : duat).CharacterNameToSprite(name);
			}
		}

        public void ShowNotification(IInteractuable obj, InputImageType action, ActionText text, Sprite icon)
        {
            ShowNotification(obj, action, text);

            if (obj.canInteract)
            {
                // A null icon leaves the icon image hidden.
                iconImage.gameObject.SetActive(icon!=null);
                iconImage.sprite = icon;
            }
        }

        void ShowNotificationInternal(InputImageType action, ActionText text)
        {
            _panelrt.anchoredPosition = new Vector2(500,_panelrt.anchoredPosition.y);
            iconImage.gameObject.SetActive(false);
            actionText.font = i18n.GetFont(i18n.LanguageFontEnum.Pixel);
            actionText.text = i18n.GetLocalizedText(i18n.LocalizedDatabaseEnum.Actions, "_" + text.ToString());
            buttonAction.Action = action;

            actionText.gameObject.SetActive(true);
            buttonAction.gameObject.SetActive(true);

            // The panel starts shifted right by its own width and slides to x 0 over one second
            // while audioClip plays.
            _panelrt.anchoredPosition = new Vector2(_panelrt.sizeDelta.x, _panelrt.anchoredPosition.y);

            if (_movePanelTo != null)
            {
                StopCoroutine(_movePanelTo);
                _movePanelTo = null;
            }

            _movePanelTo = StartCoroutine(MovePanelTo(0, 1, audioClip));
        }

        void HideNotificationInternal()
        {
            if (_movePanelTo != null)
            {
                StopCoroutine(_movePanelTo);
                _movePanelTo = null;
            }

            // Sliding out returns the panel to x equal to its width in 0.15 s and passes no clip,
            // so the audio source's clip is set to null.
            _movePanelTo = StartCoroutine(MovePanelTo(_panelrt.sizeDelta.x, 0.15f));
        }

        /// <summary>
        /// Each frame eases from the panel's current x toward to, and elapseTime advances by
        /// 1/inTime per second of unscaled time, so the slide keeps running when Time.timeScale is
        /// 0. The last line snaps the panel exactly onto to. Starting a slide stops whatever the
        /// audio source was playing.
        /// </summary>
        IEnumerator MovePanelTo(float to, float inTime, AudioClip audioClip = null)
        {
            var elapseTime = 0.0f;
            var rate = 1.0f / inTime;

            _audioSource.Stop();
            _audioSource.clip = audioClip;
            _audioSource.Play();

            while (elapseTime < 1.0)
            {
                float _x = Com.LuisPedroFonseca.ProCamera2D.Utils.EaseFromTo(_panelrt.anchoredPosition.x, to, elapseTime, Com.LuisPedroFonseca.ProCamera2D.EaseType.EaseOut);
                _panelrt.anchoredPosition = new Vector2(_x, _panelrt.anchoredPosition.y);
                elapseTime += Time.unscaledDeltaTime * rate;

                yield return null;
            }

            _panelrt.anchoredPosition = new Vector3(to, _panelrt.anchoredPosition.y);
        }
    }

    [Serializable]
    public struct CharactersSprite
    {
        public Sprite Chris;
        public Sprite Matt;
        public Sprite Charlie;
        public Sprite BigJoe;
        public Sprite Kevin;

        /// <summary>
        /// Names other than the five listed return null, which then becomes the icon sprite.
        /// </summary>
        public Sprite CharacterNameToSprite(CharacterNames name)
        {
            switch (name)
            {
                case CharacterNames.Chris:
                    return Chris;
                case CharacterNames.Matt:
                    return Matt;
                case CharacterNames.Charlie:
                    return Charlie;
                case CharacterNames.BigJoe:
                    return BigJoe;
                case CharacterNames.Kevin:
                    return Kevin;
                default:
                    return null;
            }
        }
    }
}
