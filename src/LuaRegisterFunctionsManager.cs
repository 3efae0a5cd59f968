using System.Reflection;
using UnityEngine;
using PixelCrushers.DialogueSystem;
using CrossingSouls.GUI;
using CrossingSouls.GUI.Inventory;
using CrossingSouls.Player;

/**
 * Lives on the Dialogue Manager's object. Makes the game's methods that only the dialogue database's
 * Lua calls (conditions and scripts) into Lua functions, each under its own method name, bound to the
 * singleton that owns it. GameManager registers them once the game is configured and again after a
 * reset of the dialogue database (main menu, loading a slot), when the Lua environment is new.
 */
public class LuaRegisterFunctionsManager : MonoBehaviour {

    #region Registration
    public void Registration() {
        // Saving
        Register(GameManager.Instance, typeof(GameManager), "SaveSlotLua");
        // Characters
        Register(PlayerManager.Instance, typeof(PlayerManager), "SetCharacterSkills");
        Register(PlayerManager.Instance, typeof(PlayerManager), "AddAvailableCharacter");
        Register(PlayerManager.Instance, typeof(PlayerManager), "RemoveAvailableCharacter");
        Register(PlayerManager.Instance, typeof(PlayerManager), "RestoreAllCharactersHealth");
        Register(PlayerManager.Instance, typeof(PlayerManager), "CharacterHasDead");
        // Inventory
        Register(GUIController.InventaryController, typeof(InventoryController), "AddProfile");
        Register(GUIController.InventaryController, typeof(InventoryController), "HasItem");
    }

    public void Unregistration() {
        Lua.UnregisterFunction("SaveSlotLua");
        Lua.UnregisterFunction("SetCharacterSkills");
        Lua.UnregisterFunction("AddAvailableCharacter");
        Lua.UnregisterFunction("RemoveAvailableCharacter");
        Lua.UnregisterFunction("RestoreAllCharactersHealth");
        Lua.UnregisterFunction("CharacterHasDead");
        Lua.UnregisterFunction("AddProfile");
        Lua.UnregisterFunction("HasItem");
    }
    #endregion

    // Registers the public method of that name under the same name; target null for a static method.
    void Register(object target, System.Type type, string methodName) {
        MethodInfo method = type.GetMethod(methodName);
        Lua.RegisterFunction(methodName, method.IsStatic ? null : target, method);
    }
}
