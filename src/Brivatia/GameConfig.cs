/*
 * Launch settings kept in a JSON file via JsonUtility: window mode, resolution (default windowed
 * 1920x1080) and an optional test list.
 */
using System;
using System.IO;
using UnityEngine;

namespace brivatia
{
	[Serializable]
	public class GameConfig
	{
		public bool runWindowed = true;
		public Vector2Int screenResolution = new Vector2Int(1920, 1080);

		public bool runTests;
		public string[] tests;

		public static GameConfig CreateFromFile(string file)
		{
			if(File.Exists(file))
			{
				string json = File.ReadAllText(file);
				if(!string.IsNullOrEmpty(json))
				{
					return JsonUtility.FromJson<GameConfig>(json);
				}
			}
			// Null if the file is missing or empty.
			return null;
		}

		public void WriteFile(string filename)
		{			
			Utils.CreateTextFile(filename, JsonUtility.ToJson(this));
		}
	}
}
