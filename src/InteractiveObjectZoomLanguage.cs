/*
 * Interactive object that, after the base use handling, shows one of ten sprites full screen,
 * chosen by the language code in the game settings. Each supported code maps to one field.
 */
using UnityEngine;
using VoxelBusters.RuntimeSerialization;

[RuntimeSerializable(false)]
public class InteractiveObjectZoomLanguage : CrossingSouls.InteractiveObject
{
    /// <summary>
    /// One sprite per supported language code. The field pt_br serves code "pt-BR", and zhTW and
    /// zhCN serve "zh-TW" and "zh-CN".
    /// </summary>
    public Sprite en, es, fr, de, pt_br, ru, ja, ko, zhTW, zhCN;

    #region Interactive methods
    public override void OnUse()
    {
        base.OnUse();

        string language = GameManager.SettingsController.Language;

        // Matching is exact and case-sensitive. "pt-BR" shows pt_br, but "pt", "EN" or "pt_BR"
        // match no case and nothing is shown.
        switch (language)
        {
            case "en":
                {
                    CrossingSouls.GUI.GUIController.FullscreenImage.Show(en);
                    break;
                }
            case "es":
                {
                    CrossingSouls.GUI.GUIController.FullscreenImage.Show(es);
                    break;
                }
            case "fr":
                {
                    CrossingSouls.GUI.GUIController.FullscreenImage.Show(fr);
                    break;
                }
            case "de":
                {
                    CrossingSouls.GUI.GUIController.FullscreenImage.Show(de);
                    break;
                }
            case "pt-BR":
                {
                    CrossingSouls.GUI.GUIController.FullscreenImage.Show(pt_br);
                    break;
                }
            case "ru":
                {
                    CrossingSouls.GUI.GUIController.FullscreenImage.Show(ru);
                    break;
                }
            case "ja":
                {
                    CrossingSouls.GUI.GUIController.FullscreenImage.Show(ja);
                    break;
                }
            case "ko":
                {
                    CrossingSouls.GUI.GUIController.FullscreenImage.Show(ko);
                    break;
                }
            case "zh-TW":
                {
                    CrossingSouls.GUI.GUIController.FullscreenImage.Show(zhTW);
                    break;
                }
            case "zh-CN":
                {
                    CrossingSouls.GUI.GUIController.FullscreenImage.Show(zhCN);
                    break;
                }
        }
    }
    #endregion
}
