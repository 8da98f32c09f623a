using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using MiniJSON;

/// <summary>
/// Parsing, config lookups, file saving and native messages shared by the controllers.
/// </summary>
public static class Helper
{
	/// <summary>
	/// One "Key: Value" a line; lines without ':' are skipped.
	/// </summary>
	public static Dictionary<string, string> ParseInfoFile(string text)
	{
		Dictionary<string, string> result = new Dictionary<string, string>();
		foreach (string line in text.Split('\n'))
		{
			int colon = line.IndexOf(':');
			if (colon > 0)
			{
				result[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
			}
		}
		return result;
	}

	/// <summary>
	/// "RRGGBBAA" in hex, e.g. "3399FFFF".
	/// </summary>
	public static Color ParseStringToRGBA(string hex)
	{
		return new Color(Convert.ToByte(hex.Substring(0, 2), 16) / 255f,
			Convert.ToByte(hex.Substring(2, 2), 16) / 255f,
			Convert.ToByte(hex.Substring(4, 2), 16) / 255f,
			Convert.ToByte(hex.Substring(6, 2), 16) / 255f);
	}

	/// <summary>
	/// Null when the JSON is not an object.
	/// </summary>
	public static Dictionary<string, object> ParseJSONToDict(string json)
	{
		return Json.Deserialize(json) as Dictionary<string, object>;
	}

	/// <summary>
	/// Walks nested dictionaries along a dotted path such as "features.useCloudReco". A null
	/// container, a missing key or a null value gives the default; booleans come back as
	/// "true"/"false".
	/// </summary>
	public static string GetFromContainer(IDictionary<string, object> container, string path, string defaultValue = null)
	{
		object value = container;
		foreach (string key in path.Split('.'))
		{
			IDictionary<string, object> dict = value as IDictionary<string, object>;
			if (dict == null || !dict.ContainsKey(key))
			{
				return defaultValue;
			}
			value = dict[key];
		}
		if (value == null)
		{
			return defaultValue;
		}
		if (value is bool)
		{
			return (bool)value ? "true" : "false";
		}
		return value.ToString();
	}

	/// <summary>
	/// Writes the text to persistentDataPath/folder/fileName, creating the folder.
	/// </summary>
	public static void SaveToDocuments(string content, string fileName, string folder)
	{
		string directory = Application.persistentDataPath + "/" + folder;
		Directory.CreateDirectory(directory);
		File.WriteAllText(Path.Combine(directory, fileName), content);
	}

	/// <summary>
	/// Native alert with the given button; "OK" when none is given.
	/// </summary>
	public static void DisplayNativeMessage(string title, string message, string[] buttons = null)
	{
		EtceteraAndroid.showAlert(title, message, buttons == null ? "OK" : buttons[0]);
	}

	public static T[] ConvertToArray<T>(object[] array)
	{
		T[] result = new T[array.Length];
		for (int i = 0; i < array.Length; i++)
		{
			result[i] = (T)array[i];
		}
		return result;
	}

	/// <summary>
	/// Finds a child by name at any depth below the parent; null when absent.
	/// </summary>
	public static GameObject FindChild(GameObject parent, string name)
	{
		foreach (Transform child in parent.transform)
		{
			if (child.name == name)
			{
				return child.gameObject;
			}
			GameObject found = FindChild(child.gameObject, name);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}
}
