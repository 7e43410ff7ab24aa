// Stand-in for the Unity engine's assets and the components that use them: materials, textures,
// lights, audio and mesh renderers hold their settings only. No rendering, no pixel work, no sound.
using System.Collections.Generic;

namespace UnityEngine {
	public class Shader : Object { }

	public class Texture : Object { }

	public enum TextureFormat { ARGB32 = 5 }

	public enum TextureWrapMode { Repeat, Clamp }

	public class Texture2D : Texture {
		byte[] image;
		public TextureWrapMode wrapMode;

		/// <summary>
		/// Size, format and mip chain are ignored here, whereas Unity allocates a texture of that
		/// size.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { }

		// The image is kept as given; EncodeToPNG gives it back.
		public bool LoadImage(byte[] data) {
			image = data;
			// Always true here, unlike Unity, which decodes PNG or JPG data and returns false when
			// it can't.
			return true;
		}

		public byte[] EncodeToPNG() {
			return image;
		}

		public void Apply() { }
	}

	public class Material : Object {
		public Shader shader = new Shader();
		public Vector2 mainTextureOffset;
		public Vector2 mainTextureScale = new Vector2(1, 1);
		Dictionary<string, Color> colors = new Dictionary<string, Color>();
		Dictionary<string, float> floats = new Dictionary<string, float>();
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		HashSet<string> keywords = new HashSet<string>();

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public Color GetColor(string name) { return colors.GetValueOrDefault(name); }
		public void SetColor(string name, Color value) { colors[name] = value; }
		public float GetFloat(string name) { return floats.GetValueOrDefault(name); }
		public void SetFloat(string name, float value) { floats[name] = value; }
		public Texture GetTexture(string name) { return textures.GetValueOrDefault(name); }
		public void SetTexture(string name, Texture value) { textures[name] = value; }
		public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }
		public void EnableKeyword(string keyword) { keywords.Add(keyword); }
		public void DisableKeyword(string keyword) { keywords.Remove(keyword); }

		internal override Object Copy() {
			var copy = (Material)base.Copy();
			copy.colors = new Dictionary<string, Color>(colors);
			copy.floats = new Dictionary<string, float>(floats);
			copy.textures = new Dictionary<string, Texture>(textures);
			copy.keywords = new HashSet<string>(keywords);
			return copy;
		}
	}

	public class MeshRenderer : Component {
		/// <summary>
		/// All callers share this plain field, whereas Unity's getter returns a copy of the array,
		/// with instantiated materials.
		/// </summary>
		public Material[] materials = new Material[0];

		public Material material {
			get { return materials.Length > 0 ? materials[0] : null; }
			set { materials = new Material[] { value }; }
		}
	}

	public enum LightType { Spot, Directional, Point }

	public class Light : Component {
		public LightType type;
		public float intensity;
		public Color color;
	}

	public class AudioClip : Object { }

	public class AudioSource : Component {
		public AudioClip clip;
		public float pitch = 1;
	}
}
