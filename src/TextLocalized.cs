/*
 * Keeps a UI Text in the current language. The text typed in the scene serves as the lookup key.
 * On start and on every language change, the component puts in the font for languageFont and the
 * translated string from localizedDatabase.
 */
using CrossingSouls;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class TextLocalized : MonoBehaviour
{

    public i18n.LocalizedDatabaseEnum localizedDatabase;
    public i18n.LanguageFontEnum languageFont;

    private Text m_Text;
    protected Text Text
    {
        get
        {
            // The original text is captured on first access, before any translation overwrites it,
            // so every later change translates from the same key.
            if (m_Text == null)
            {
                m_Text = (Text)GetComponent(typeof(Text));
                _originalText = m_Text.text;
            }
            return m_Text;
        }
    }

    string _originalText = string.Empty;

    void OnEnable()
    {
        // Removing before adding prevents a second subscription when the object is disabled and
        // then enabled again.
        SettingsController.OnLanguageChange -= OnLanguageChanged;
        SettingsController.OnLanguageChange += OnLanguageChanged;
    }

    void Start()
    {
        OnLanguageChanged(GameManager.SettingsController.Language);
    }

    void OnDestroy()
    {
        SettingsController.OnLanguageChange -= OnLanguageChanged;
    }

    void OnLanguageChanged(string newLanguage)
    {
        Text.font = i18n.GetFont(languageFont);
        Text.text = i18n.GetLocalizedText(localizedDatabase, _originalText);
    }
}
