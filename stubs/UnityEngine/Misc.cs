// Stand-in for smaller Unity types: AnimationCurve and Keyframe, AnimationEvent, MaterialPropertyBlock, Terrain, SystemInfo, ISerializationCallbackReceiver.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Keyframe
	{
		public Keyframe(float time, float value)
		{
			this.time = time;
			this.value = value;
		}

		public float time { get; set; }
		public float value { get; set; }
	}

	// A curve through its keys, straight between them (Unity's tangents are not kept).
	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys = new Keyframe[0];

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		public int length { get { return keys.Length; } }
		public Keyframe this[int index] { get { return keys[index]; } }

		public float Evaluate(float time)
		{
			if (keys.Length == 0)
			{
				return 0f;
			}
			if (time <= keys[0].time)
			{
				return keys[0].value;
			}
			for (int i = 1; i < keys.Length; i++)
			{
				if (time <= keys[i].time)
				{
					Keyframe a = keys[i - 1], b = keys[i];
					return Mathf.Lerp(a.value, b.value, (time - a.time) / (b.time - a.time));
				}
			}
			return keys[keys.Length - 1].value;
		}
	}

	/// <summary>
	/// Empty here, with none of the fields, such as time and functionName, that Unity's
	/// AnimationEvent carries.
	/// </summary>
	public class AnimationEvent
	{
	}

	public class MaterialPropertyBlock
	{
		private readonly Dictionary<int, object> values = new Dictionary<int, object>();

		public void SetTexture(int nameID, Texture value) { values[nameID] = value; }
		public void SetColor(int nameID, Color value) { values[nameID] = value; }
		public void Clear() { values.Clear(); }

		internal void CopyFrom(MaterialPropertyBlock other)
		{
			values.Clear();
			if (other != null)
			{
				foreach (KeyValuePair<int, object> pair in other.values)
				{
					values[pair.Key] = pair.Value;
				}
			}
		}
	}

	public class TerrainData : Object
	{
		public Vector3 size { get; set; } = new Vector3(1000f, 600f, 1000f);
	}

	// A flat terrain: its height is 0 everywhere.
	public class Terrain : Behaviour
	{
		public TerrainData terrainData { get; set; } = new TerrainData();
		public float SampleHeight(Vector3 worldPosition) { return 0f; }
	}

	public static class SystemInfo
	{
		public static string graphicsDeviceName { get { return "Null Device"; } }
	}

	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}
}
