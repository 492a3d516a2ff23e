// Stand-in for Unity's asset types (Texture, Texture2D, Sprite, Material, Shader, Mesh, clips): they keep their values and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Values are only kept in memory: pixels keyed y * width + x, material properties by name
	/// (offset and scale under name + "_ST.offset" and name + "_ST.scale"), and shader property ids
	/// numbered 1, 2, 3 in order of first request.
	/// </summary>
	public enum TextureFormat
	{
		ARGB32 = 5,
		RGBA32 = 4
	}

	public enum TextureWrapMode
	{
		Repeat,
		Clamp
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		private static Texture2D black;
		private readonly Dictionary<int, Color> pixels = new Dictionary<int, Color>();

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false)
		{
		}

		/// <summary>
		/// mipChain is ignored here.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			this.width = width;
			this.height = height;
			format = textureFormat;
		}

		internal Texture2D() : this(2, 2)
		{
		}

		public TextureFormat format { get; private set; }

		public static Texture2D blackTexture
		{
			// Its pixels are never set here, while Unity's blackTexture is filled with black.
			get
			{
				if (black == null)
				{
					black = new Texture2D(4, 4);
					black.name = "BlackTexture";
				}
				return black;
			}
		}

		public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }

		public void Apply()
		{
		}
	}

	public class Sprite : Object
	{
		internal Sprite()
		{
		}
	}

	public class Shader : Object
	{
		private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

		public static int PropertyToID(string name)
		{
			int id;
			if (!ids.TryGetValue(name, out id))
			{
				ids[name] = id = ids.Count + 1;
			}
			return id;
		}

		internal static string NameOfID(int id)
		{
			foreach (KeyValuePair<string, int> pair in ids)
			{
				if (pair.Value == id)
				{
					return pair.Key;
				}
			}
			return string.Empty;
		}

		public static Shader Find(string name)
		{
			// Never null here: any name gives a new Shader, where Unity's Find gives null for a
			// shader it does not know.
			return new Shader { name = name };
		}
	}

	public class Material : Object
	{
		private Dictionary<string, object> properties = new Dictionary<string, object>();

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			shader = source.shader;
			properties = new Dictionary<string, object>(source.properties);
		}

		internal Material()
		{
		}

		internal override Object ShallowCopy()
		{
			return new Material(this);
		}

		public Shader shader { get; set; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

		private T Get<T>(string key, T fallback)
		{
			object value;
			return properties.TryGetValue(key, out value) ? (T)value : fallback;
		}

		public void SetFloat(string name, float value) { properties[name] = value; }
		public void SetColor(string name, Color value) { properties[name] = value; }
		private Color GetColor(string name) { return Get(name, Color.white); }
		public void SetTexture(string name, Texture value) { properties[name] = value; }
		public Texture GetTexture(string name) { return Get<Texture>(name, null); }
		public void SetTexture(int nameID, Texture value) { SetTexture(Shader.NameOfID(nameID), value); }
		public Texture GetTexture(int nameID) { return GetTexture(Shader.NameOfID(nameID)); }
		public void SetTextureOffset(string name, Vector2 value) { properties[name + "_ST.offset"] = value; }
		public Vector2 GetTextureOffset(string name) { return Get(name + "_ST.offset", Vector2.zero); }
		public void SetTextureScale(string name, Vector2 value) { properties[name + "_ST.scale"] = value; }
		public void SetTextureOffset(int nameID, Vector2 value) { SetTextureOffset(Shader.NameOfID(nameID), value); }
		public void SetTextureScale(int nameID, Vector2 value) { SetTextureScale(Shader.NameOfID(nameID), value); }
		public Vector2 GetTextureScale(string name) { return Get(name + "_ST.scale", Vector2.one); }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public int[] triangles { get; set; } = new int[0];
	}

	public class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	public class AnimationClip : Object
	{
		public float length { get; set; }
	}
}
