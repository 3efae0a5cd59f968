/*
 * Modal viewer that shows one sprite and pauses play. Show sets the sprite at native size, opens
 * the panel, pushes itself onto GUIController.windows, saves the game state and switches to
 * IngameMenu. Hide, also run when Cancel is pressed while open, undoes these steps, restores the
 * saved state, then clears OnHide and calls it once. The isActive guards turn a repeated Show or
 * Hide into a no-op.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace CrossingSouls.GUI
{
    public class FullscreenImage : MonoBehaviour, IWindows
    {
        [HeaderAttribute("Audio")]
        public AudioClip open;

        public AudioClip close;

        public Image image;

        private GameObject _panel;
        private AudioSource _audioSource;

        public System.Action OnHide;

        /// <summary>
        /// The game state saved in Show and put back by Hide.
        /// </summary>
        private GameManager.States _cacheState;

        public bool isActive
        {
            get { return _panel.activeSelf; }
            set { _panel.SetActive(value); }
        }

        void Awake()
        {
            _panel = transform.Find("Panel").gameObject;
            _audioSource = GetComponent<AudioSource>();
        }

        void Update()
        {
            if (isActive && GameManager.InputDeviceController.InventoryPauseInputProfile.Cancel.WasPressed)
            {
                Hide();
            }
        }

        public void Show( Sprite sprite)
        {
            if (isActive)
            {
                return;
            }

            _audioSource.PlayOneShot(open);

            image.sprite = sprite;
            image.SetNativeSize();

            isActive = true;

            GUIController.windows.Push(this);

            // The state must be saved before the change below, or Hide would restore IngameMenu.
            _cacheState = GameManager.State;

            GameManager.ChangeState(GameManager.States.IngameMenu);
        }

        public void Hide()
        {
            if (!isActive)
            {
                return;
            }

            _audioSource.PlayOneShot(close);

            // Pop removes whichever window is on top, so any window pushed after Show should
            // already be closed.
            GUIController.windows.Pop();

            isActive = false;

            image.sprite = null;

            GameManager.ChangeState(_cacheState);


            System.Action onHide = OnHide;
            // Clearing the callback makes it fire once per Show, so callers set it again each
            // time.
            OnHide = null;
            if (onHide != null)
            {
                onHide();
            }
        }

    }

}
