/*
 * Keeps the save file and the slots used while playing. Components register through the static Add
 * into objectsInScene, and every save copies that registry into the working slot _tempSlot.
 * SaveSlot clones the working slot into the Save and rewrites the whole file. SaveAutosave keeps
 * only an in-memory clone. LoadSlot clones a stored slot into the working slot, restores global
 * state, then loads the checkpoint scene. Reset empties the working and autosave slots for a new
 * game.
 */
using UnityEngine;
using VoxelBusters.RuntimeSerialization;

using CrossingSouls.Player;
using CrossingSouls.GUI.Inventory;
using CrossingSouls.Core;

using System.IO;
using System;
using System.Collections.Generic;

using PixelCrushers.DialogueSystem;
using Language.Lua;
using UnityEngine.SceneManagement;
using Steamworks;

namespace CrossingSouls.SaveSystem
{
	public class SerializedManager
	{
		#region Constants
		/// <summary>
		/// File name placed inside the per-user folder built by SaveURI.
		/// </summary>
		private const string CROSSINGSOULS_SAVE_KEY = "GameSave.sav";
		#endregion

		private Save _currentSave;
		private Slot _tempSlot;
		private Slot _tempAutosaveSlot;
		/// <summary>
		/// Static registry filled by every component's Add call. It is cleared by
		/// SaveScene_internal and at the start of LoadSlot, so it holds only objects registered
		/// since then.
		/// </summary>
		private static Dictionary<string, IRuntimeSerializable> objectsInScene = new Dictionary<string, IRuntimeSerializable>();

		public bool IsGameLoadedFromSave { get; set; }
		public string SaveURI
		{
			get
			{
				// Each read queries Steam and creates the folder if it is missing, giving
				// persistentDataPath/<steam id>/GameSave.sav.
				string userID = SteamUser.GetSteamID().ToString();
                string appPath = Path.Combine(Application.persistentDataPath, userID);
                if (!Directory.Exists(appPath))
                {
                    Directory.CreateDirectory(appPath);
                }

                return Path.Combine(appPath, CROSSINGSOULS_SAVE_KEY);
            }
		}
		public int LastSlotUsed { get { return _currentSave.LastSlotSaved; } set { _currentSave.LastSlotSaved = value; } }
		
		public SerializedManager(int slots)
		{
			// An existing file wins and the slots argument is ignored. Read or parse exceptions
			// are not caught here.
			if (File.Exists(SaveURI))
			{
				_currentSave = RSManager.DeserializeData<Save>(File.ReadAllText(SaveURI));
			}
			else
			{
				_currentSave = new Save(slots);
			}
			_tempSlot = new Slot();
		}

		/// <summary>
		/// This function only tell you if some saved game exists (in any slot)
		/// but not if the desired slot to load has game saved
		/// </summary>
		public bool ExistAnySavedGame()
		{
			return _currentSave != null ? _currentSave.HasAnyStartGame() : false;
		}

		public bool ExistAnySavedGame(out Save save)
		{
			if (_currentSave != null)
			{
				save = _currentSave;
				return _currentSave != null ? _currentSave.HasAnyStartGame() : false;
			}
			else
			{
				save = null;
				return false;
			}
		}

		public bool ExistSlot(int slotIndex, out Slot slot)
		{
			if (_currentSave == null)
			{
				slot = null;
				return false;
			}

			// The Save indexer clamps slotIndex, so an out-of-range index reports on the nearest
			// slot instead.
			slot = _currentSave[slotIndex];
			return slot != null;

		}
		#region Autosave
		/// <summary>
		/// The autosave exists only in memory: SaveSlot and SaveAutosave set it and Reset clears
		/// it, so none survives a restart.
		/// </summary>
		public bool ExistAutoSave()
		{
			return _tempAutosaveSlot != null;
		}

		public bool ExistAutoSave(out Slot slot)
		{
			if (_currentSave == null)
			{
				slot = null;
				return false;
			}

			slot = _tempAutosaveSlot;
			return slot != null;
		}
		#endregion

		/// <summary>
		/// Applies the working slot's stored data for sceneName to the matching objects now loaded.
		/// </summary>
		public void LoadScene_internal(string sceneName)
		{
			_tempSlot.DeserializeScene(sceneName);
		}

		public void LoadSlot(Slot slot, float fadeIn = 1f, float fadeOut = 1f)
		{
			// Drops registrations from the scene being left before the stored state is applied.
			objectsInScene.Clear();

			// Cloning keeps later saves into the working slot from changing the stored Save until
			// SaveSlot writes it.
			if (slot != null)
				_tempSlot = (Slot)slot.Clone();
			else
			{
				Debug.LogWarning("SerializedManager.LoadSlot: Trying to load a null slot");
				return;
			}

			// Lua, achievements and checkpoint data are restored before the scene loads. Player
			// and inventory are restored only in the callback after the level is loaded. A null
			// checkpoint means no scene load happens at all.
			CheckPointInfo info = _tempSlot.RestoreCheckPoint();
			_tempSlot.RestoreLuaEnviroment();
			_tempSlot.RestoreAchievements();
			if (info != null)
			{
				GameManager.SceneController.LoadLevel(info.sceneName, false, GameManager.States.Playing, fadeIn, 0, () => {
					PlayerManager.MovePlayerAndCameraTo(info.playerPosition, info.currentLevel);
					_tempSlot.RestorePlayerManager();
					_tempSlot.RestoreInventoryController();
					GameManager.SceneController.FadeOut(fadeOut);
				}, string.Empty);
			}
		}

		/// <summary>
		/// False stores only the scene's objects, not player or global data; the registry is then
		/// emptied for the next scene.
		/// </summary>
		public void SaveScene_internal(string sceneName, SceneInfo sceneInfo)
		{
			_tempSlot.SerializeScene(sceneName, sceneInfo, objectsInScene, false);
			objectsInScene.Clear();
		}

		public bool SaveSlot(int slotIndex, string sceneName, SceneInfo sceneInfo)
		{
			bool result = true;
			try
			{
				// True also captures player, checkpoint, Lua, inventory, dialogue database and
				// achievement data.
				_tempSlot.SerializeScene(sceneName, sceneInfo, objectsInScene, true);

				// The stored copy is a clone, so play that continues after saving can't alter it.
				Slot slot = (Slot)_tempSlot.Clone();
				_currentSave[slotIndex] = slot;
				_currentSave.LastSlotSaved = slotIndex;
				// The whole Save is rewritten on every save. On any exception the slot may already
				// be replaced in memory, but the method logs the error and returns false.
				File.WriteAllText(SaveURI, RSManager.Serialize(_currentSave));
				// A manual save also becomes the current autosave.
				_tempAutosaveSlot = (Slot)_tempSlot.Clone();
			}
			catch (Exception e)
			{
				Debug.LogError(e.ToString());
				result = false;
			}

			return result;
		}

		public bool SaveAutosave(string sceneName, SceneInfo sceneInfo)
		{
			bool result = true;
			try
			{
				_tempSlot.SerializeScene(sceneName, sceneInfo, objectsInScene, true);
				_tempAutosaveSlot = (Slot)_tempSlot.Clone();
			}
			catch (Exception e)
			{
				Debug.LogError(e.ToString());
				result = false;
			}
			return result;
		}
		
		public void DeleteSlot(int slotIndex)
		{
			try
			{
				_currentSave.RemoveSlot(slotIndex);
				File.WriteAllText(SaveURI, RSManager.Serialize(_currentSave));
			}
			catch (Exception e)
			{
				Debug.LogError(e.ToString());
			}
		}

		public void Reset()
		{
			_tempSlot = new Slot();
			_tempAutosaveSlot = null;
			IsGameLoadedFromSave = false;
		}

		/// <summary>
		/// Add a value to the dictionary if not exist
		/// </summary>
		public static void Add(string key, IRuntimeSerializable value)
		{
			// Null values and empty keys are rejected. Duplicate keys are ignored, so the first
			// registration under a key wins.
			if (value == null)
			{
				Debug.LogError("SerializedManager.Add: The value passed as parameter is null");
				return;
			}
			if (string.IsNullOrEmpty(key))
			{
				// The cast assumes every registered value is a MonoBehaviour.
				Debug.LogError("SerializedManager.Add: The key passed as parameter is null or empty (" + ((MonoBehaviour)value).name + ")");
				return;
			}
			try
			{
				if (!objectsInScene.ContainsKey(key))
					objectsInScene.Add(key, value);
			}
			catch (ArgumentNullException e)
			{
				Debug.LogError("SerializedManager.Add: The key passed as parameter is null or empty\n" + e.ToString());
			}
		}
	}
}
