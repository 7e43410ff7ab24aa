/*
 * Copies engine colors, vectors and rotations into plain float fields and back. The implicit casts
 * go both ways, so saved-slime fields can be assigned from engine values and read as them without
 * explicit conversion.
 */
using UnityEngine;
using System;

// The engine's math types aren't serializable; these stand in for them in saved slimes.
[Serializable]
public struct SerializableColor {
	public float r, g, b, a;

	public static implicit operator SerializableColor(Color c) {
		return new SerializableColor { r = c.r, g = c.g, b = c.b, a = c.a };
	}
	public static implicit operator Color(SerializableColor c) {
		return new Color(c.r, c.g, c.b, c.a);
	}

	/// <summary>
	/// Prints through Color, so a saved color reads like the engine's, e.g. RGBA(0.200, 0.800,
	/// 0.400, 0.900).
	/// </summary>
	public override string ToString() {
		return ((Color)this).ToString();
	}
}

[Serializable]
public struct SerializableVector3 {
	public float x, y, z;

	public static implicit operator SerializableVector3(Vector3 v) {
		return new SerializableVector3 { x = v.x, y = v.y, z = v.z };
	}
	public static implicit operator Vector3(SerializableVector3 v) {
		return new Vector3(v.x, v.y, v.z);
	}
	/// <summary>
	/// A Vector2 gets z = 0, and casting back to Vector2 drops z, so (1, 2) stays (1, 2) only
	/// through the Vector2 casts.
	/// </summary>
	public static implicit operator SerializableVector3(Vector2 v) {
		return new SerializableVector3 { x = v.x, y = v.y };
	}
	public static implicit operator Vector2(SerializableVector3 v) {
		return new Vector2(v.x, v.y);
	}
}

[Serializable]
public struct SerializableQuaternion {
	public float x, y, z, w;

	public Quaternion ToQuaternion() {
		return new Quaternion(x, y, z, w);
	}

	public static implicit operator SerializableQuaternion(Quaternion q) {
		return new SerializableQuaternion { x = q.x, y = q.y, z = q.z, w = q.w };
	}
	public static implicit operator Quaternion(SerializableQuaternion q) {
		return q.ToQuaternion();
	}
}
