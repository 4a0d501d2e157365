using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Keeps the downloaded game data file on the device between starts. Paths are absolute when
/// isFullPath is set, otherwise under Application.persistentDataPath. Failures are logged and
/// reported by the result, never thrown.
/// </summary>
public class JsonDataStoreProcessor
{
	static JsonDataStoreProcessor _instance;

	public static JsonDataStoreProcessor SharedInstance
	{
		get
		{
			if (_instance == null)
				_instance = new JsonDataStoreProcessor();
			return _instance;
		}
	}

	string FullPath(string path, bool isFullPath)
	{
		return isFullPath ? path : Path.Combine(Application.persistentDataPath, path);
	}

	/// <summary>
	/// Writes text to the file, replacing it; false when it could not be written.
	/// </summary>
	public bool Save(string text, string path, bool isFullPath)
	{
		try
		{
			string file = FullPath(path, isFullPath);
			string dir = Path.GetDirectoryName(file);
			if (!string.IsNullOrEmpty(dir))
				Directory.CreateDirectory(dir);
			File.WriteAllText(file, text);
			return true;
		}
		catch (Exception e)
		{
			TELSAVAN.LogError("JsonDataStore save failed : " + path + " " + e.Message);
			return false;
		}
	}

	/// <summary>
	/// The file's text, or string.Empty when there is no readable file.
	/// </summary>
	public string Load(string path, bool isFullPath)
	{
		try
		{
			string file = FullPath(path, isFullPath);
			return File.Exists(file) ? File.ReadAllText(file) : string.Empty;
		}
		catch (Exception e)
		{
			TELSAVAN.LogError("JsonDataStore load failed : " + path + " " + e.Message);
			return string.Empty;
		}
	}

	public void DeleteOldVersion(string path)
	{
		try
		{
			if (File.Exists(path))
				File.Delete(path);
		}
		catch (Exception e)
		{
			TELSAVAN.LogError("JsonDataStore delete failed : " + path + " " + e.Message);
		}
	}
}
