/*
 * Serializable record of one save slot, written to and read from a JSON file under
 * Application.persistentDataPath. Saving first runs FillSaveData, which copies the name of every
 * progress marker from the app's game status along with the reload point and a debug label. OnSave
 * then serialises the object with JsonUtility and overwrites the slot's file. OnLoad is the static
 * path back: it gives false and a null result when the file is missing or parses to null, and
 * otherwise compares the stored version with CurrentSaveVersion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace brivatia
{
	[Serializable]
	public class GameSaveData
	{
		public int saveVersion = CurrentSaveVersion;
		public int saveCounter;
		public string developerDebug = "";
		public string reloadPointName = ""; // Last checkpoint the player was at. Used to load back to when respawning
		public string[] progress;

		public const int CurrentSaveVersion = 1000;
		public const int c_MaxSaveSlots = 5;

		private static string GetFilePath(int slotIndex)
		{
			// The slot index is zero-padded to three digits, so slot 3 maps to
			// GameSaveData_003.bf.
			return $"{Application.persistentDataPath}/GameSaveData_{slotIndex:000}.bf";
		}

		private bool FillSaveData(string reloadPoint, string debug = "default")
		{
			 List<GameProgressionMarker> progressMarkers = AppManagerSomerville.singleton.gameStatus.GetAllProgressMarkers();
			saveVersion = CurrentSaveVersion;
			saveCounter++;
			developerDebug = $"{debug}";
			reloadPointName = reloadPoint;

			// progress is rebuilt from scratch on each save, with one marker name per entry in the
			// order the markers are returned.
			progress = new string[progressMarkers.Count];
			for (int i = 0; i < progressMarkers.Count; i++)
			{
				progress[i] = $"{progressMarkers[i].name}";
			}

			return true;
		}

		private void OnSave(int slotIndex)
		{
			string filePath = GetFilePath(slotIndex);

			DebugManager.PostMessage($"Saving {filePath} ...");
			saveCounter++;

			string json = JsonUtility.ToJson(this);
			File.WriteAllText(filePath, json);
		}

		public static bool OnLoad(int slotIndex, out GameSaveData settings)
		{
			string filePath = GetFilePath(slotIndex);

			if (File.Exists(filePath))
			{
				string json = File.ReadAllText(filePath);

				GameSaveData data = JsonUtility.FromJson<GameSaveData>(json);

				if (data != null)
				{
					settings = data;
					settings.OnSuccessfulLoad();
					return true;
				}
			}
			settings = null;
			return false;
		}

		private void OnSuccessfulLoad()
		{
			// A version mismatch only logs a message; the loaded fields are still used as read.
			if (saveVersion != CurrentSaveVersion)
			{
				OnOldSaveDataLoaded();
			}
		}

		private void OnOldSaveDataLoaded()
		{
			Debug.Log($"SaveData loaded is version {saveVersion} current savedata is version {CurrentSaveVersion}");

		}

		public bool TrySaveCurrentGame(int slotIndex, string reloadPoint, string debug = "default")
		{
			if(FillSaveData(reloadPoint, debug))
			{
				OnSave(slotIndex);
				return true;
			}
			return false;
		}

		public static void OnSaveCurrentProgress(int slotIndex, string reloadPoint)
		{
			// A fresh instance is used, so the counter in the written file does not carry over
			// from earlier saves of the same slot.
			GameSaveData save = new GameSaveData();
			save.TrySaveCurrentGame(slotIndex, reloadPoint);
		}

		public string GetDebugInfo()
		{
			// Expects progress to have been set, either by a save or by a load.
			return $"{reloadPointName} x{progress.Length}progress";
		}
	}
}
