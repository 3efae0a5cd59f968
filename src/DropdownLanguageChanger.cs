/*
 * Keeps a UI Dropdown and the language setting in sync: choosing an option stores its text as the
 * language.
 */
using UnityEngine;
using UnityEngine.UI;

public class DropdownLanguageChanger : MonoBehaviour
{
    Dropdown _dropdown;

    void Awake()
    {
        _dropdown = GetComponent(typeof(Dropdown)) as Dropdown;
        _dropdown.onValueChanged.AddListener(OnValueChanged);
    }

    void Start()
    {
        int indexDropdown = _dropdown.options.FindIndex(x => x.text == GameManager.SettingsController.Language);
        // With no matching option index 0 is picked, which may fire OnValueChanged and save that
        // option's text.
        _dropdown.value = indexDropdown != -1 ? indexDropdown : 0;
    }

    void OnValueChanged(int newIndex)
    {
        GameManager.SettingsController.Language = _dropdown.options[newIndex].text;
    }
}
