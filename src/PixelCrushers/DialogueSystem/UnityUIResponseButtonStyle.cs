/*
 * Styles a dialogue response button from UI events. Selecting plays a sound, recolors the label
 * and shows the child image. Deselecting restores the color and hides the image, and submitting
 * plays a second sound. The image shows the input-device icon for the configured action and
 * follows device changes through a static event, subscribed only while the button is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using CrossingSouls;


namespace PixelCrushers.DialogueSystem
{
    public class UnityUIResponseButtonStyle : MonoBehaviour, ISelectHandler, IDeselectHandler, ISubmitHandler
    {

        /// <summary>
        /// One source serves both the select and the submit sounds, so each new sound cuts off the
        /// last.
        /// </summary>
        public AudioSource audioSource;

        [Header("OnSelect")]
        public AudioClip onSelectAudioClip;
        public Color onSelectColor;
        /// <summary>
        /// Chooses which icon the active input device supplies for the image.
        /// </summary>
        public InputImageController.InputImageType action;
        

        [Header("OnDeselect")]
        public Color onDeselectColor;


        [Header("OnSubmit")]
        public AudioClip onSubmitAudioClip;        


        /// <summary>
        /// The first Text and Image found on this object or its children, cached in Awake; Awake
        /// runs before OnEnable, so both are set before they are used.
        /// </summary>
        private Text _text;
        private Image _image;


        #region Monobehaviour Methods
        
        private void OnEnable () {
            // Each enable starts the button deselected, with the label in its deselect color and
            // the icon hidden.
            OnDeselect(null);

            // Removing the handler before adding it means repeated enables never stack duplicate
            // subscriptions.
            InputImageController.OnActiveDeviceImageChanged -= OnActiveDeviceImageChanged;
            InputImageController.OnActiveDeviceImageChanged += OnActiveDeviceImageChanged;
        }//OnEnable


        private void OnDisable () {
            // Unsubscribing keeps the static event from calling back into a disabled or destroyed
            // button.
            InputImageController.OnActiveDeviceImageChanged -= OnActiveDeviceImageChanged;
        }//OnDisable


        private void OnActiveDeviceImageChanged (InputImageObject newDevice) {
            _image.sprite = newDevice.GetInputImage (action);
            // Icons differ between devices, so the image is resized to the new sprite's pixel
            // size.
            _image.SetNativeSize ();
        }//OnActiveDeviceImageChanged
        

        private void Awake()
        {
            _text = GetComponentInChildren(typeof(Text)) as Text;
            _image = GetComponentInChildren(typeof(Image)) as Image;

            // Hides the icon through alpha alone and keeps its RGB; OnSelect and OnDeselect only
            // switch alpha between 1 and 0.
            _image.color = new Color(_image.color.r, _image.color.g, _image.color.b, 0);
            OnActiveDeviceImageChanged(InputImageController.CurrentInputImageObject);
        }
        
        #endregion



        public void OnSelect(BaseEventData eventData)
        {
            // The current sound is stopped before the clip is swapped so the new one starts from
            // the beginning.
            audioSource.Stop();
            audioSource.clip = onSelectAudioClip;
            audioSource.Play();

            _text.color = onSelectColor;
            _image.color = new Color(_image.color.r, _image.color.g, _image.color.b, 1);
        }

        
        public void OnDeselect(BaseEventData eventData)
        {
            _text.color = onDeselectColor;
            _image.color = new Color(_image.color.r, _image.color.g, _image.color.b, 0);
        }

        public void OnSubmit(BaseEventData eventData)
        {
            audioSource.Stop();
            audioSource.clip = onSubmitAudioClip;
            audioSource.Play();
        }


    }

}
