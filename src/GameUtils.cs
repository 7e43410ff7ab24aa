using UnityEngine;
using System;
using System.Text;

public static class GameUtils {
	// Drops the suffixes the engine adds to copies: " (Instance)" and "(Clone)".
	public static string CleanObjName(string name) {
		return name.Replace(" (Instance)", string.Empty).Replace("(Clone)", string.Empty);
	}

	// UTF-8 in base64, with '-' for '/' so that the result fits in a file name.
	public static string Base64Encode(string text) {
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).Replace('/', '-');
	}

	public static string Base64Decode(string encoded) {
		return Encoding.UTF8.GetString(Convert.FromBase64String(encoded.Replace('-', '/')));
	}

	// StreamingAssets sit inside the package on phones, so files are read through WWW.
	public static WWW ReadFromFile(string path) {
		return new WWW(path.Contains("://") ? path : "file://" + path);
	}

	public static GameObject FindDeepChild(GameObject parent, string name) {
		var found = FindDeepChild(parent.transform, name);
		return found == null ? null : found.gameObject;
	}

	// Searches all descendants, depth first.
	public static Transform FindDeepChild(Transform parent, string name) {
		for (int i = 0; i < parent.childCount; i++) {
			var child = parent.GetChild(i);
			if (child.name == name) {
				return child;
			}
			var found = FindDeepChild(child, name);
			if (found != null) {
				return found;
			}
		}
		return null;
	}
}
