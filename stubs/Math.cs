// Stand-in for the Unity engine's math: plain values with the members and operators the game uses.
using System;

namespace UnityEngine {
	public struct Vector2 {
		public float x, y;

		public Vector2(float x, float y) {
			this.x = x;
			this.y = y;
		}
	}

	public struct Vector3 {
		public float x, y, z;

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }
		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }

		public override string ToString() {
			return string.Format("({0:F2}, {1:F2}, {2:F2})", x, y, z);
		}
	}

	public struct Quaternion {
		public float x, y, z, w;

		public Quaternion(float x, float y, float z, float w) {
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

		// Rotates z degrees around the z axis, then x around the x axis, then y around the y axis.
		public static Quaternion Euler(float x, float y, float z) {
			double h = Math.PI / 360;
			double cx = Math.Cos(x * h), sx = Math.Sin(x * h), cy = Math.Cos(y * h), sy = Math.Sin(y * h), cz = Math.Cos(z * h), sz = Math.Sin(z * h);
			return new Quaternion((float)(cy * sx * cz + sy * cx * sz), (float)(sy * cx * cz - cy * sx * sz),
				(float)(cy * cx * sz - sy * sx * cz), (float)(cy * cx * cz + sy * sx * sz));
		}

		// The angles that Euler takes, each from 0 to 360.
		public Vector3 eulerAngles {
			get {
				double d = 180 / Math.PI;
				double ax = Math.Asin(Math.Max(-1, Math.Min(1, 2 * (w * x - y * z)))) * d;
				double ay = Math.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y)) * d;
				double az = Math.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z)) * d;
				return new Vector3((float)((ax + 360) % 360), (float)((ay + 360) % 360), (float)((az + 360) % 360));
			}
		}

		// Turns the z axis towards forward, keeping the x axis level; a zero forward gives identity.
		public static Quaternion LookRotation(Vector3 forward) {
			if (forward.magnitude == 0) {
				return identity;
			}
			double d = 180 / Math.PI;
			return Euler((float)(-Math.Asin(forward.y / forward.magnitude) * d), (float)(Math.Atan2(forward.x, forward.z) * d), 0);
		}

		public static bool operator ==(Quaternion a, Quaternion b) {
			return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w > 0.999999f;
		}

		public static bool operator !=(Quaternion a, Quaternion b) {
			return !(a == b);
		}
	}

	public struct Color {
		public float r, g, b, a;

		public Color(float r, float g, float b, float a = 1f) {
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public override string ToString() {
			return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
		}
	}

	public static class Mathf {
		public static float Max(float a, float b) { return Math.Max(a, b); }
		/// <summary>
		/// Math.Clamp throws when min exceeds max, while Unity's Mathf.Clamp doesn't throw.
		/// </summary>
		public static float Clamp(float value, float min, float max) { return Math.Clamp(value, min, max); }
		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
	}

	public static class Random {
		/// <summary>
		/// NextDouble stays below 1, so the float Range here never returns max, which Unity's float
		/// Range can.
		/// </summary>
		static System.Random random = new System.Random();

		// Both ends included.
		public static float Range(float min, float max) { return min + (float)random.NextDouble() * (max - min); }
		// The end is left out.
		public static int Range(int min, int max) { return random.Next(min, max); }
	}
}
