/*
 * Slot is one saved game: global state kept as serialized strings, plus a Chapter of per-scene
 * object data. SerializeScene fills both when writing to file and only the scene data otherwise.
 * SerializedManager.LoadSlot calls the Restore methods to push the strings back into live objects.
 * Lua state is saved as a script of assignments built from the Conversation, Item and Variable
 * tables, and replayed with Lua.RunRaw. Chapter holds the Scenes of a single chapter number; each
 * Scene maps unique IDs to serialized component data. Clone copies the chapter and scene lists so
 * copies never share them.
 */
using UnityEngine;
using Language.Lua;
using PixelCrushers.DialogueSystem;
using VoxelBusters.RuntimeSerialization;

using CrossingSouls.Player;
using CrossingSouls.GUI;
using CrossingSouls.GUI.Inventory;
using CrossingSouls.Core;

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace CrossingSouls.SaveSystem
{
	[Serializable]
	[RuntimeSerializable(true, true)]
	public class Slot : ICloneable
	{
		[SerializeField]
		private string playerData;
		[SerializeField]
		private string checkPointData;
		[SerializeField]
		private string luaEnvironmentData;
		[SerializeField]
		private string inventoryData;
		[SerializeField]
		private string loadedDatabaseNamesData;
		[SerializeField]
		private string achievements;
		[SerializeField]
		private Chapter chapter;

		public Slot() { chapter = new Chapter(); }

		#region Serialize
		/// <summary>
		/// In charge of serializing the data of the scene passed as parameter into this slot
		/// </summary>
		public void SerializeScene(string sceneName, SceneInfo sceneInfo, Dictionary<string, IRuntimeSerializable> data, bool _toFile)
		{
			// With no SceneInfo nothing is stored, not even global data.
			if (sceneInfo == null)
			{
				Debug.LogWarningFormat("SerializedManager.SerializeScene: No se encuentra el object SceneInfo en la escena \"{0}\". SerializeScene canceled.", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
				return;
			}

			if (_toFile)
			{
				playerData = RSManager.Serialize(PlayerManager.Instance);
				// The scene name comes from the active scene, not from the sceneName parameter.
				checkPointData = RSManager.Serialize(new CheckPointInfo(
					sceneInfo.chapterNum, 
					sceneInfo.chapterName, 
					UnityEngine.SceneManagement.SceneManager.GetActiveScene().name, 
					PlayerManager.Instance.ActiveCharacter.Parent.PlayerWorldPosition.ShadowLevel,
					PlayerManager.Instance.ActiveCharacter.Parent.PlayerWorldPosition.CurrentPosition));
#region LuaEnviroment
				//Serialize current lua enviroment			
				StringBuilder sb = new StringBuilder(10240, 1048576);
				// The builder is capped at 1048576 characters; going past that throws, which the
				// save methods catch. A list entry gives, for example, "Conversation[3].Count = 2;
				// ".
				AppendData(sb, "Conversation", "Count", "Conversation[{0}].Count = {1}; ");
				AppendData(sb, "Item", "State", "Item[\"{0}\"].State = \"{1}\"; ");
				AppendVariableData(sb);
				luaEnvironmentData = RSManager.Serialize(sb.ToString());
#endregion

				inventoryData = RSManager.Serialize(GUIController.InventaryController);

				//Store assets that we need to reload in LoadSlotTable
				FieldInfo loadedDatabasesField = typeof(DatabaseManager).GetField("loadedDatabases", BindingFlags.NonPublic | BindingFlags.Instance);
				// Reads DatabaseManager's private loadedDatabases field by reflection. Only the
				// names are kept; RestoreLuaEnviroment reloads them from
				// Resources/DialogueDatabases.
				List<DialogueDatabase> loadedDatabases = loadedDatabasesField.GetValue(DialogueManager.DatabaseManager) as List<DialogueDatabase>;
				List<string> _loadedDatabaseNames = new List<string>();
				loadedDatabases.ForEach(x => _loadedDatabaseNames.Add(x.name));
				loadedDatabaseNamesData = RSManager.Serialize(_loadedDatabaseNames);

				achievements = RSManager.Serialize(Achivement.achivements);
			}

			// In the same chapter, the scene's entry is updated or added. A different chapter
			// number discards all earlier scene data. For example, saving in chapter 2 after
			// chapter 1 keeps only chapter 2 scenes.
			if (chapter != null && sceneInfo.chapterNum == chapter.GetCurrentChapterNum())
			{
				Scene scene = chapter.GetSceneByName(sceneName);
				if (scene != null)
				{
					scene.SerializeScene(data);
				}
				else
				{
					scene = chapter.Add(sceneName);
					scene.SerializeScene(data);
				}
			}
			else
			{
				chapter = new Chapter(sceneInfo.chapterNum);
				chapter.Add(sceneName).SerializeScene(data);
			}
		}
		#endregion


		#region Deserialize
		/// <summary>
		/// A missing chapter or scene leaves the objects unchanged.
		/// </summary>
		public void DeserializeScene(string sceneName)
		{
			if (chapter != null)
			{
				Scene scene = chapter.GetSceneByName(sceneName);
				if (scene != null)
					scene.DeserializeScene();
			}
		}

		public CheckPointInfo RestoreCheckPoint()
		{
			CheckPointInfo info = RSManager.DeserializeData<CheckPointInfo>(checkPointData);
			if (info != null)
				Debug.LogFormat("Restoring CheckPointInfo ({0} {1}: {2}", info.chapterTitle, info.chapterNum, info.sceneName);

			return info;
		}

		public void RestoreLuaEnviroment()
		{
			Debug.Log("Restoring LuaEnviroment");
			// The order matters. The database is reset and Lua functions are re-registered, the
			// saved databases are added back (missing ones are logged), then the saved script
			// overwrites the reset values, and last the status table is refreshed.
			DialogueManager.ResetDatabase(DatabaseResetOptions.KeepAllLoaded);
			LuaRegisterFunctionsManager luaRegisterManager = DialogueManager.Instance.GetComponent(typeof(LuaRegisterFunctionsManager)) as LuaRegisterFunctionsManager;
			luaRegisterManager.Unregistration();
			luaRegisterManager.Registration();

			List<string> loadedDatabaseNames = RSManager.DeserializeData<List<string>>(loadedDatabaseNamesData);
			for (int i = 0; i < loadedDatabaseNames.Count; i++)
			{
				DialogueDatabase database = Resources.Load("DialogueDatabases/" + loadedDatabaseNames[i]) as DialogueDatabase;
				if (database != null)
				{
					Debug.Log("SerializedManager.RestoreLuaEnviroment: Restoring db: " + loadedDatabaseNames[i]);
					DialogueManager.AddDatabase(database);
				}
				else
				{
					Debug.LogError("SerializedManager.RestoreLuaEnviroment: Error while restoring db: " + loadedDatabaseNames[i]);
				}
			}

			string saveLuaEnviroment = RSManager.DeserializeData<string>(luaEnvironmentData);
			Lua.RunRaw(saveLuaEnviroment);
			DialogueLua.RefreshStatusTableFromLua();
		}

		public void RestorePlayerManager()
		{
			Debug.Log("Restoring PlayerManager");
			// Deserializes into the existing singleton rather than a new instance.
			RSManager.DeserializeData<PlayerManager>(playerData, null, Singleton<PlayerManager>.Instance);
		}

		public void RestoreInventoryController()
		{
			Debug.Log("Restoring Inventory");
			// Both are reset first, so items missing from the saved data don't carry over.
			GUIController.InventaryController.Reset();
			GUIController.Dpad.Reset();
			RSManager.DeserializeData<InventoryController>(inventoryData, null, GUIController.InventaryController);
		}

		public void RestoreAchievements()
		{
			Debug.Log("Restoring Achievements");
			RSManager.DeserializeData<Dictionary<AchivementEnum, Achivement>>(achievements, null, Achivement.achivements);
		}
#endregion

		#region Utilils
		public void AppendData(StringBuilder sb, string table, string valueName, string format)
		{
			// The named table must exist; otherwise luaTable is null and the next line throws.
			LuaTable luaTable = Lua.Environment.GetValue(table) as LuaTable;

			LuaTable fieldTable;
			var list = luaTable.ListValues;
			if (list != null)
			{
				// List entries are numbered from 1 in iteration order, matching Lua's 1-based
				// indexes.
				int count = 0;
				foreach (var entry in list)
				{
					count++;
					fieldTable = entry.Value as LuaTable;
					Process(sb, count.ToString(), fieldTable, valueName, format);
				}
			}
			var dict = luaTable.KeyValuePairs;
			if (dict != null)
			{
				LuaValue key;
				foreach (var entry in dict)
				{
					key = entry.Key;
					fieldTable = entry.Value as LuaTable;
					Process(sb, key.ToString(), fieldTable, valueName, format);
				}
			}
		}

		/// <summary>
		/// Writes at most one line per entry, for the first field named valueName; entries without
		/// that field add nothing.
		/// </summary>
		private void Process(StringBuilder sb, string id, LuaTable fieldTable, string valueName, string format)
		{
			var fieldKPs = fieldTable.KeyValuePairs;
			foreach (var fieldEntry in fieldKPs)
			{
				LuaString key = fieldEntry.Key as LuaString;
				if (string.Equals(key.Text, valueName))
				{
					sb.AppendFormat(format, id, fieldEntry.Value.ToString());
					break;
				}
			}
		}

		private void AppendVariableData(StringBuilder sb)
		{
			LuaTable luaTable = Lua.Environment.GetValue("Variable") as LuaTable;

			var dict = luaTable.KeyValuePairs;
			if (dict != null)
			{
				foreach (var entry in dict)
				{
					sb.AppendFormat("Variable[\"{0}\"] = {1}; ", entry.Key, GetString(entry.Value.Value));
				}
			}
		}

		/// <summary>
		/// Turns a value into a Lua literal. Null becomes nil, booleans are lowercased (True
		/// becomes true), and strings are quoted with backslash, quote, CR and LF escaped, so a"b
		/// becomes "a\"b".
		/// </summary>
		private string GetString(object o)
		{
			if (o == null) return "nil";
			Type type = o.GetType();
			if (type == typeof(string)) return '"' + o.ToString().Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n") + '"';
			if (type == typeof(bool)) return o.ToString().ToLower();
			return o.ToString();
		}
		#endregion

		/// <summary>
		/// The strings are immutable, so sharing them is harmless; the chapter is cloned down to
		/// its scene tuples.
		/// </summary>
		public object Clone()
		{
			return new Slot
			{
				playerData = this.playerData,
				checkPointData = this.checkPointData,
				luaEnvironmentData = this.luaEnvironmentData,
				inventoryData = this.inventoryData,
				loadedDatabaseNamesData = this.loadedDatabaseNamesData,
				achievements = this.achievements,
				chapter = (Chapter)this.chapter.Clone()
			};
		}
	}

	[Serializable]
	[RuntimeSerializable(true, true)]
	public class Chapter : ICloneable
	{
		[SerializeField]
		private List<Scene> _scenes;
		[SerializeField]
		private int _chapterNum = -1;

		public Chapter()
		{
			_scenes = new List<Scene>();
			_chapterNum = -1;
		}

		public Chapter(int chapterNum) : this()
		{
			_chapterNum = chapterNum;
		}

		public Scene GetSceneByName(string _sceneName)
		{
			// Returns the first scene with that name, or null if there is none.
			return _scenes.Find(x => x.SceneName == _sceneName);
		}

		public int GetCurrentChapterNum()
		{
			return _chapterNum;
		}

		public Scene Add(string sceneName)
		{
			Scene scene = new Scene(sceneName);
			_scenes.Add(scene);
			return scene;
		}

		public object Clone()
		{
			Chapter newChapter = new Chapter(_chapterNum);
			for (int i = 0; i < _scenes.Count; i++)
			{
				newChapter._scenes.Add((Scene)_scenes[i].Clone());
			}
			return newChapter;
		}
	}

	[Serializable]
	[RuntimeSerializable(true, true)]
	public class Scene : ICloneable
	{
		[SerializeField]
		private string _sceneName;
		[SerializeField]
		private List<SaveTuple> _sceneObjects;
		public string SceneName { get { return _sceneName; } }

		/// <summary>
		/// Leaves _sceneObjects null; the parameterless constructor serves deserialization.
		/// </summary>
		public Scene() { }
		public Scene(string _sceneName)
		{
			_sceneObjects = new List<SaveTuple>();
			this._sceneName = _sceneName;
		}

		/// <summary>
		/// Serialize all elements in "objectsInScene" which implement IRuntimeSerializable
		/// </summary>
		public void SerializeScene(Dictionary<string, IRuntimeSerializable> objectsInScene)
		{
			if (objectsInScene == null)
				return;

			foreach (KeyValuePair<string, IRuntimeSerializable> kvp in objectsInScene)
			{
				if (string.IsNullOrEmpty(kvp.Key))
				{
					Debug.LogWarningFormat("SerializedManager.SerializeScene: The object \"{0}\" has a null or empty UniqueID", kvp.Value);
					continue;
				}

				// Entries are replaced by key, so each ID has one entry. Objects not in this
				// registry keep their earlier saved data.
				string raw = RSManager.Serialize(kvp.Value);
				int index = _sceneObjects.FindIndex(x => x.Key == kvp.Key);
				if (index != -1)
					_sceneObjects[index] = new SaveTuple(kvp.Key, raw);
				else
					_sceneObjects.Add(new SaveTuple(kvp.Key, raw));
			}
		}

		/// <summary>
		/// Deserialize all elements we need to initialize for the current scene
		/// </summary>
		public void DeserializeScene()
		{
			if (_sceneObjects.Count == 0)
				return;
			
			// FindObjectsOfTypeAll also returns inactive objects and assets; objects hidden from
			// the hierarchy are skipped. Data is deserialized into each matching instance.
			UnityEngine.Object[] objects = Resources.FindObjectsOfTypeAll(typeof(MonoBehaviour));
			for (int i = 0; i < objects.Length; i++)
			{
				UnityEngine.Object obj = objects[i];
				if (obj is IRuntimeSerializable && obj.hideFlags != HideFlags.HideInHierarchy)
				{
					IRuntimeSerializable irs = obj as IRuntimeSerializable;
					if (!string.IsNullOrEmpty(irs.UniqueID))
					{
						int index = _sceneObjects.FindIndex(x => x.Key == irs.UniqueID);
						if (index != -1)
						{
							RSManager.DeserializeData(_sceneObjects[index].Value, null, irs);
						}
					}
				}
			}
		}

		public object Clone()
		{
			// Each SaveTuple is recreated, so the two scene lists are independent.
			Scene scene = new Scene(_sceneName);
			foreach (var tuple in _sceneObjects)
			{
				scene._sceneObjects.Add(new SaveTuple(tuple.Key, tuple.Value));
			}
			return scene;
		}
	}
}
