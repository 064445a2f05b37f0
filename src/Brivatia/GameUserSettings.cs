/*
 * Holds the audio volumes, the audio toggle and the chosen save slot, persisted as one JSON file
 * under Application.persistentDataPath. OnSave increments saveCounter and overwrites the file.
 * OnLoad reads the file back and catches and logs any exception, so a missing or unreadable file
 * gives false and a null result. OnSettingsUpdated pushes the values into the app's audio manager
 * and current slot index, then asks the app to save user settings.
 */
using System;
using System.IO;
using UnityEngine;
namespace brivatia
{
	[Serializable]
	public class GameUserSettings
	{
		public int saveCounter;
		public bool audioEnabled = true;
		public float soundVolume = 1;
		public float musicVolume = 1;
		public float masterVolume = 1;
		public int saveSlotIndex;

		private static string GetGameOptionsFilePath()
		{
			return Application.persistentDataPath + "/GameUserSettings.bf";
		}

		public void OnSave()
		{
			saveCounter++;
			string gameOptionsFilePath = GetGameOptionsFilePath();

			string json = JsonUtility.ToJson(this);
			File.WriteAllText(gameOptionsFilePath, json);

			DebugManager.PostMessage($"Saved {gameOptionsFilePath}");
		}

		public static bool OnLoad(out GameUserSettings settings)
		{
			string gameOptionsFilePath = GetGameOptionsFilePath();

			try
			{
				if (File.Exists(gameOptionsFilePath))
				{
					string json = File.ReadAllText(gameOptionsFilePath);

					GameUserSettings data = JsonUtility.FromJson<GameUserSettings>(json);

					if (data != null)
					{
						settings = data;
						return true;
					}
				}
			}
			catch (System.Exception ex)
			{
				Debug.LogError($"Failed to load Game User Settings at '{gameOptionsFilePath}'");
				Debug.LogException(ex);
			}
			settings = null;
			return false;
		}

		/// <summary>
		/// With onlyIfUpdated true, values are pushed only when a volume or the slot index differs
		/// from what the app currently holds; audioEnabled is not compared. Volumes use exact float
		/// comparison, so any difference counts as a change. Passing false forces both the push and
		/// the save request. Nothing happens when the app singleton or its audio manager is
		/// missing.
		/// </summary>
		public void OnSettingsUpdated(bool onlyIfUpdated = true)
		{
			if(AppManagerSomerville.singleton && AppManagerSomerville.singleton.audioManager)
			{
				bool changes = false;
				if(AppManagerSomerville.singleton.audioManager.userMusicVolume != musicVolume ||
					AppManagerSomerville.singleton.audioManager.userSoundVolume != soundVolume ||
					AppManagerSomerville.singleton.audioManager.userMasterVolume != masterVolume)
				{
					changes = true;
				}
				if(AppManagerSomerville.singleton.CurrentSaveSlotIndex != saveSlotIndex)
				{
					changes = true;
				}

				if (!onlyIfUpdated || changes)
				{
					AppManagerSomerville.singleton.audioManager.userMusicVolume = musicVolume;
					AppManagerSomerville.singleton.audioManager.userSoundVolume = soundVolume;
					AppManagerSomerville.singleton.audioManager.userMasterVolume = masterVolume;
					AppManagerSomerville.singleton.CurrentSaveSlotIndex = saveSlotIndex;
					AppManagerSomerville.singleton.RequestSaveUserSettings();
				}
			}
		}
	}
}
