/*
 * Write stores a game string with its save time as indented JSON, creating the folder when needed.
 * ReadAll parses every .json file back. Count only counts the files, so its number can include
 * files that ReadAll skips.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Local saved games: one JSON file each in a folder, named after the save.
/// </summary>
public static class SaveGameDataManager {
	public const string EXTENSION = ".json";

	public struct SaveGameStruct {
		public StorageFile m_StorageFile;
		public SaveGameData m_Data;
	}

	public class StorageFile {
		public string FileName;
	}

	public class SaveGameData {
		public string m_GameData;
		public DateTime m_SaveDate;
	}

	public static string GetPath(string aFolder, string aFileName) {
		// The extension is added only when it is missing, so "slot1" and "slot1.json" name the
		// same file.
		return Path.Combine(aFolder, aFileName.EndsWith(EXTENSION) ? aFileName : aFileName + EXTENSION);
	}

	public static void Write(string aFolder, string aFileName, string aGameData) {
		Directory.CreateDirectory(aFolder);
		SaveGameData data = new SaveGameData { m_GameData = aGameData, m_SaveDate = DateTime.Now };
		File.WriteAllText(GetPath(aFolder, aFileName), JsonConvert.SerializeObject(data, Formatting.Indented));
	}

	public static int Count(string aFolder) {
		return Directory.Exists(aFolder) ? Directory.GetFiles(aFolder, "*" + EXTENSION).Length : 0;
	}

	/// <summary>
	/// The readable saves of the folder, newest first; an unreadable file is skipped.
	/// </summary>
	public static List<SaveGameStruct> ReadAll(string aFolder) {
		List<SaveGameStruct> saves = new List<SaveGameStruct>();
		if (!Directory.Exists(aFolder)) {
			return saves;
		}
		foreach (string path in Directory.GetFiles(aFolder, "*" + EXTENSION)) {
			try {
				SaveGameData data = JsonConvert.DeserializeObject<SaveGameData>(File.ReadAllText(path));
				if (data != null) {
					// The returned name drops the extension, which GetPath adds back.
					StorageFile file = new StorageFile { FileName = Path.GetFileNameWithoutExtension(path) };
					saves.Add(new SaveGameStruct { m_StorageFile = file, m_Data = data });
				}
			} catch (Exception e) {
				Debug.LogWarning("SaveGameDataManager::ReadAll skips " + path + ": " + e.Message);
			}
		}
		// Comparing b with a reverses the order of m_SaveDate, which Write sets from local time.
		saves.Sort((a, b) => b.m_Data.m_SaveDate.CompareTo(a.m_Data.m_SaveDate));
		return saves;
	}
}
