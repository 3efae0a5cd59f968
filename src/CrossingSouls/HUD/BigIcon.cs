/*
 * Drives one player's portrait panel: a localized name, an animated picture, a heart slider for
 * health, and an energy slider with a white fill that lags behind. ConfigureBigIcon binds the
 * panel to a PlayerSlotHUD, moves the health and energy event subscriptions from any previous slot
 * to the new one, and seeds the bars. Later changes arrive through UpdateHealth and UpdateEnergy.
 * Each keeps at most one running animation coroutine and ignores calls while the panel is
 * inactive. OnEnable pulls the current values again so the bars catch up.
 */
using CrossingSouls.Player;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace CrossingSouls.HUD
{
    public class BigIcon : MonoBehaviour
    {
        public GameObject panel;
        public Animator pictureAnimator;
        public Text characterName;

        [Header("Sliders")]
        public Slider energySlider;
        public HeartSlider heartSlider;

        [Header("Audios")] 
        public AudioClip onFullHealth;
        public AudioClip onFullEnergy;

        Image _whiteEnergyFill;
        AudioSource _audioSource;

        //health
        Slider[] hearts;

        //Coroutines
        Coroutine updateHealthCourutine;
        Coroutine updateEnergyCourutine;

        #region "Properties"
        /// <summary>
        /// Looked up on first use under the energy slider at FillArea/FillWhite, then cached, so
        /// energySlider must be assigned before this is read.
        /// </summary>
        public Image WhiteEnergyFill
        {
            get { //"FillArea/FillWhite"
                if (_whiteEnergyFill == null)
                    _whiteEnergyFill = energySlider.transform.Find("FillArea/FillWhite").GetComponent<Image>();
                return _whiteEnergyFill;
            }
        }

        public PlayerSlotHUD PlayerSlotHUD { get; set; }

        #endregion

        /// <summary>
        /// Does nothing until ConfigureBigIcon has set PlayerSlotHUD. IsDuat is 1 when the
        /// character's realm is Duat and 0 otherwise.
        /// </summary>
        private void OnEnable()
        {
            if (PlayerSlotHUD != null)
            {
                if (pictureAnimator != null)
                {
                    pictureAnimator.SetFloat("IsDuat", PlayerSlotHUD.characterManagerLink.Parent.Realm == Realms.Duat ? 1 : 0);
                }

                UpdateEnergy(PlayerSlotHUD.GetCurrentEnergy(), PlayerSlotHUD.GetTotalEnergy());
                UpdateHealth(PlayerSlotHUD.GetCurrentHealth(), PlayerSlotHUD.GetTotalHearths());

                // Removing before adding keeps a single language handler even if OnEnable runs
                // again without an OnDisable in between.
                SettingsController.OnLanguageChange -= SettingsController_OnLanguageChange;
                SettingsController.OnLanguageChange += SettingsController_OnLanguageChange;
            }
        }

        private void OnDisable()
        {
            SettingsController.OnLanguageChange -= SettingsController_OnLanguageChange;
        }

        private void SettingsController_OnLanguageChange(string newLanguage)
        {
            characterName.font = i18n.GetFont(i18n.LanguageFontEnum.Pixel);
            // The key is an underscore, the slot object's name and "Name", so a slot named X reads
            // _XName from the NPC database.
            characterName.text = i18n.GetLocalizedText(i18n.LocalizedDatabaseEnum.NPC, "_"+PlayerSlotHUD.name + "Name");
        }

        private void Awake()
        {
            _audioSource = GetComponent(typeof(AudioSource)) as AudioSource;
        }

        public void ConfigureBigIcon(PlayerSlotHUD psHUD)
        {
            // Unhook the previous slot first, otherwise its health and energy events would keep
            // driving this panel after the switch.
            if (PlayerSlotHUD != null)
            {
                PlayerSlotHUD.characterManagerLink.CharacterHealth.UpdateHealthHandler -= UpdateHealth;
                PlayerSlotHUD.characterManagerLink.CharacterHealth.UpdateEnergyHandler -= UpdateEnergy;
            }

            // Stop animations started for the previous character so they cannot finish by writing
            // its values onto the new one.
            if (updateEnergyCourutine != null)
            {
                StopCoroutine(updateEnergyCourutine);
            }

            if (updateHealthCourutine != null)
            {
                StopCoroutine(updateHealthCourutine);
            }

            PlayerSlotHUD = psHUD;
            //char name
            characterName.font = i18n.GetFont(i18n.LanguageFontEnum.Pixel);
            characterName.text = i18n.GetLocalizedText(i18n.LocalizedDatabaseEnum.NPC, "_"+psHUD.name + "Name");
            //health heart
            
            heartSlider.Init(psHUD);

            //energy fill
            energySlider.value = PlayerSlotHUD.GetCurrentEnergy();
            // The white fill width is energy times 0.39, so 100 energy gives 39 units; the height
            // is fixed at 4 here.
            WhiteEnergyFill.rectTransform.sizeDelta = new Vector2(PlayerSlotHUD.GetCurrentEnergy() * 0.39f, 4);
            pictureAnimator.runtimeAnimatorController = PlayerSlotHUD.characterAnimator;
            panel.SetActive(true);

            // IsDuat is only set here, after the controller swap, when the animator reports it has
            // been initialized.
            if (pictureAnimator.isInitialized)
            {
                pictureAnimator.SetFloat("IsDuat", PlayerSlotHUD.characterManagerLink.Parent.Realm == Realms.Duat ? 1 : 0);
            }
            
            //functions observer subscribe
            PlayerSlotHUD.characterManagerLink.CharacterHealth.UpdateHealthHandler += UpdateHealth;
            PlayerSlotHUD.characterManagerLink.CharacterHealth.UpdateEnergyHandler += UpdateEnergy;
        }

        /// <summary>
        /// Compares against the heart slider's current value, not the total. A lower value fires
        /// Damage and removes hearts, a higher one fires RestoreLife and adds them, and an equal
        /// one only stops any running animation.
        /// </summary>
        public void UpdateHealth(float current, float total)
        {
            if (!panel.activeInHierarchy) return;
            if (updateHealthCourutine != null)
            {
                StopCoroutine(updateHealthCourutine);
            }
            if (current < heartSlider.currentValue)
            {
                pictureAnimator.SetTrigger("Damage");
                updateHealthCourutine = StartCoroutine(heartSlider.RemoveHeartsCO(current));
                
            }
            else if (current > heartSlider.currentValue)
            {
                pictureAnimator.SetTrigger("RestoreLife");
                updateHealthCourutine = StartCoroutine(heartSlider.AddHeartsCO(current));
            }
        }

        /// <summary>
        /// Same pattern as UpdateHealth, checked against energySlider.value; total is not read
        /// here.
        /// </summary>
        public void UpdateEnergy(float current, float total)
        {
            if (!panel.activeInHierarchy) return;
            if (updateEnergyCourutine != null)
            {
                StopCoroutine(updateEnergyCourutine);
            }
            if (current < energySlider.value)
            {
                updateEnergyCourutine = StartCoroutine(UpdateEnergyRemoveCO(current));
                
            }
            else if (current > energySlider.value)
            {
                updateEnergyCourutine = StartCoroutine(UpdateEnergyAddCO(current));
                
            }
        }

        /// <summary>
        /// On a gain, the slider and the white fill jump straight to the new value. After one frame
        /// the handle is cleared, and onFullEnergy plays if the slider sits at maxValue.
        /// </summary>
        IEnumerator UpdateEnergyAddCO(float current)
        {
            energySlider.value = current;
            WhiteEnergyFill.rectTransform.sizeDelta = new Vector2(current * 0.39f, WhiteEnergyFill.rectTransform.sizeDelta.y);
            yield return null;
            updateEnergyCourutine = null;
            if (energySlider.value == energySlider.maxValue)
            {
                _audioSource.PlayOneShot(onFullEnergy);
            }
        }

        /// <summary>
        /// On a loss, the slider drops at once while the white fill shrinks to match over about
        /// 0.57 s, because t climbs 1.75 per second; this leaves a trail showing the lost energy.
        /// The fill colour ping-pongs between white and red at 1.25 times t, so at t = 0.8 it is
        /// fully red and at t = 1 it is 75 % of the way to red.
        /// </summary>
        IEnumerator UpdateEnergyRemoveCO(float current)
        {
            energySlider.value = current;
            float t = 0;
            Vector2 oldValue = WhiteEnergyFill.rectTransform.sizeDelta;
            while (t <= 1)
            {
                t += Time.deltaTime * 1.75f;
                WhiteEnergyFill.color = Color.Lerp(Color.white, Color.red, Mathf.PingPong(t * 1.25f, 1));
                WhiteEnergyFill.rectTransform.sizeDelta = Vector2.Lerp(oldValue, new Vector2(energySlider.value * 0.39f, oldValue.y), t);
                yield return null;
            }
            updateEnergyCourutine = null;
        }

        public void Hide()
        {
            panel.SetActive(false);
        }
    }
}
