/*
 * Serializable record of a build run, saved to and loaded from a JSON text file with JsonUtility,
 * which maps the public fields.
 */
using System;
using System.IO;
using UnityEngine;

namespace brivatia
{
	[Serializable]
	public class BuildMachineInfo
	{
		public string	owner;
		public string	collection;
		public string[]	scenes;
		public float	buildTime;
		public bool		buildComplete;
		public int		buildResult;
		public string	originalbuildFolder;

		public bool		testsRun;
		public string	testResults;
	

		public static BuildMachineInfo CreateFromFile(string file)
		{
			if(File.Exists(file))
			{
				string json = File.ReadAllText(file);
				if(!string.IsNullOrEmpty(json))
				{
					return JsonUtility.FromJson<BuildMachineInfo>(json);
				}
			}
			// Null when the file is missing or empty.
			return null;
		}

		public void WriteFile(string filename)
		{			
			Utils.CreateTextFile(filename, JsonUtility.ToJson(this));
		}
	}
}
