// Stand-in for the Unity engine's services: the log, the app's folders, player prefs, resources and
// file reads. Plain: the host sets the folders, prefs live in memory and assets are blank.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {
	public static class Debug {
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception.Message); }
	}

	public static class Application {
		public static string dataPath;
		public static string streamingAssetsPath;
		public static string persistentDataPath;
	}

	public static class PlayerPrefs {
		static Dictionary<string, int> ints = new Dictionary<string, int>();

		public static int GetInt(string key, int defaultValue) { return ints.GetValueOrDefault(key, defaultValue); }
		public static void SetInt(string key, int value) { ints[key] = value; }
	}

	public static class Resources {
		static Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		// The asset whose file under dataPath/Resources is path plus an extension: a blank one of type T,
		// named after the file, the same one each time; null when there is no such file.
		public static T Load<T>(string path) where T : Object, new() {
			var folder = Path.Combine(Application.dataPath, "Resources", Path.GetDirectoryName(path));
			var name = Path.GetFileName(path);
			var file = Directory.Exists(folder) ? Directory.EnumerateFiles(folder, name + ".*").FirstOrDefault() : null;
			if (file == null) {
				return null;
			}
			var key = typeof(T).Name + ":" + file;
			if (!loaded.ContainsKey(key)) {
				loaded[key] = new T { name = name };
			}
			return (T)loaded[key];
		}
	}

	// Reads the whole file that a path or a file:// URL names.
	public class WWW {
		public readonly byte[] bytes;

		public WWW(string url) {
			bytes = File.ReadAllBytes(url.StartsWith("file://") ? url.Substring(7) : url);
		}
	}
}
