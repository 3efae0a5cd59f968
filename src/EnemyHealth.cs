/*
 * Shows an enemy's localized name and a health slider set from maxHealth and currentHealth.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnemyHealth : MonoBehaviour
{
    public RectTransform panel;
    public Text name;
    public Slider health;

    public void ShowHealth(string name, float maxHealth, float currentHealth, float time = 3, bool show = false)
    {
        panel.gameObject.SetActive(true);
        this.name.font = CrossingSouls.i18n.GetFont(CrossingSouls.i18n.LanguageFontEnum.Pixel);
        this.name.text = CrossingSouls.i18n.GetLocalizedText(CrossingSouls.i18n.LocalizedDatabaseEnum.NPC, name);
        this.health.maxValue = maxHealth;
        this.health.value = currentHealth;

        // Auto-hides after time seconds unless show is true or time is 0 or less; CancelInvoke
        // restarts the timer, so repeated calls extend the display.
        if (time > 0 && !show)
        {
            CancelInvoke();
            Invoke("Hide", time);
        }
    }

    public void Hide()
    {
        CancelInvoke();
        panel.gameObject.SetActive(false);
    }
}
