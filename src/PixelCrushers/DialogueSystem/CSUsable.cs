/*
 * Ties a scene transform to a dialogue-database actor name for as long as this component is
 * enabled, and supplies the name shown for the object. OnEnable and OnDisable keep the
 * CharacterInfo registration matched to the component's active state. GetName replaces the base
 * lookup with a localized name when the override name is a key.
 */
using UnityEngine;
using CrossingSouls;
using CrossingSouls.Entity;
using CrossingSouls.GUI;
using PixelCrushers.DialogueSystem;

namespace PixelCrushers.DialogueSystem {
    [AddComponentMenu ("CrossingSouls/Dialogue/CS Usable")]
    public class CSUsable : Usable {

        [Tooltip("Nombre del actor al que debe asociarse este transform")]
        public string databaseName;

        #region Monobehaviour Methods

        public void OnEnable () {
            // With no actor name there is nothing to register, so the transform stays unlinked.
            if (string.IsNullOrEmpty (databaseName)) { return; };
            
            // Unregister first to prevent duplicates:
            CharacterInfo.UnregisterActorTransform (databaseName, transform);
            CharacterInfo.RegisterActorTransform (databaseName, transform);
        }//OnEnable
        
        public void OnDisable () {
            if (string.IsNullOrEmpty (databaseName)) { return; };

            CharacterInfo.UnregisterActorTransform (databaseName, transform);
        }//OnDisable

        #endregion

        #region Usable Methods

        public override string GetName() {
            // A leading underscore marks the override as a key in the NPC localization database:
            // "_x" is looked up, while "Guard" is returned as written.
            if (!string.IsNullOrEmpty (overrideName) && overrideName.StartsWith ("_")) {
                return i18n.GetLocalizedText (i18n.LocalizedDatabaseEnum.NPC, overrideName);
            }

            // A null or empty override comes back unchanged; no fallback name is chosen here.
            return overrideName;
        }//GetName

        #endregion

    }
}
