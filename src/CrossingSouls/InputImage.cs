/*
 * Keeps a UI Image showing the icon for one input action, taken from whichever icon set is
 * current. It sets the sprite on enable and when the action changes, and while enabled it listens
 * for icon-set changes so device or layout switches redraw it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CrossingSouls
{
    [RequireComponent(typeof(Image))]
    [AddComponentMenu("CrossingSouls/UI/Device Image Update")]
    public class InputImage : MonoBehaviour
    {
        [SerializeField] private InputImageController.InputImageType _action;

        private Image _buttonImage;

        public InputImageController.InputImageType Action
        {
            get => _action;
            set
            {
                _action = value;
                // Reads the current icon set with no null check, so one must already be assigned.
                ButtonImage.sprite = InputImageController.CurrentInputImageObject.GetInputImage(_action);
            }
        }
        public Image ButtonImage
        {
            get
            {
                if (_buttonImage == null)
                {
                    // Cached on first use; RequireComponent ensures an Image is present.
                    _buttonImage = GetComponent(typeof(Image)) as Image;
                }

                return _buttonImage;
            }
        }

        private void OnEnable()
        {
            if (InputImageController.CurrentInputImageObject != null)
            {
                ButtonImage.sprite = InputImageController.CurrentInputImageObject.GetInputImage(Action);
            }

            // Removing first keeps a repeated OnEnable from subscribing the handler twice.
            InputImageController.OnActiveDeviceImageChanged -= OnActiveDeviceImageChanged;
            InputImageController.OnActiveDeviceImageChanged += OnActiveDeviceImageChanged;
        }

        private void OnDisable()
        {
            InputImageController.OnActiveDeviceImageChanged -= OnActiveDeviceImageChanged;
        }

        private void OnActiveDeviceImageChanged(InputImageObject deviceImages)
        {
            // Reads the static property rather than the argument; both hold the same object when
            // the event fires.
            ButtonImage.sprite = InputImageController.CurrentInputImageObject.GetInputImage(Action);
        }
    }
}
