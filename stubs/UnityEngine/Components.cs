// Stand-in for Unity's drawing, sound and animation components (Renderer, Camera, Canvas, Animator, Animation, ParticleSystem, AudioSource, MeshFilter, ...): they keep their values and draw nothing.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField] private Material[] m_Materials = new Material[0];
		[SerializeField] private bool m_Enabled = true;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public Material sharedMaterial { get { return m_Material; } set { m_Material = value; } }

		// The first material slot.
		private Material m_Material
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set
			{
				if (m_Materials.Length == 0)
				{
					m_Materials = new Material[1];
				}
				m_Materials[0] = value;
			}
		}
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

		// Unity's array of shared materials, one a slot (a copy of the array, as Unity gives).
		public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = (Material[])value.Clone(); } }

		// Per-renderer (index -1) and per-material property blocks, kept as copies.
		[System.NonSerialized] private readonly Dictionary<int, MaterialPropertyBlock> propertyBlocks = new Dictionary<int, MaterialPropertyBlock>();

		public void GetPropertyBlock(MaterialPropertyBlock properties) { GetPropertyBlock(properties, -1); }
		public void SetPropertyBlock(MaterialPropertyBlock properties) { SetPropertyBlock(properties, -1); }

		public void GetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
		{
			MaterialPropertyBlock kept;
			properties.CopyFrom(propertyBlocks.TryGetValue(materialIndex, out kept) ? kept : null);
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
		{
			var copy = new MaterialPropertyBlock();
			copy.CopyFrom(properties);
			propertyBlocks[materialIndex] = copy;
		}

		// Like Unity, reading the material gives this renderer its own copy.
		public Material material
		{
			get
			{
				if (m_Material == null || !ownMaterial)
				{
					m_Material = m_Material == null ? new Material() : new Material(m_Material);
					ownMaterial = true;
				}
				return m_Material;
			}
			set
			{
				m_Material = value;
				ownMaterial = true;
			}
		}

		[System.NonSerialized] private bool ownMaterial;
	}

	public class MeshRenderer : Renderer
	{
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
	}

	[System.Flags]
	public enum DepthTextureMode
	{
		None = 0,
		Depth = 1
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class Camera : Behaviour
	{
		private static List<Camera> AllCameras()
		{
			var cameras = new List<Camera>();
			foreach (GameObject go in EngineLoop.Objects)
			{
				var camera = go.GetComponent<Camera>();
				if (camera != null && camera.isActiveAndEnabled)
				{
					cameras.Add(camera);
				}
			}
			return cameras;
		}

		public static int allCamerasCount { get { return AllCameras().Count; } }

		public static int GetAllCameras(Camera[] cameras)
		{
			List<Camera> all = AllCameras();
			int count = System.Math.Min(all.Count, cameras.Length);
			all.CopyTo(0, cameras, 0, count);
			return count;
		}

		public static Camera main
		{
			get
			{
				foreach (GameObject go in EngineLoop.Objects)
				{
					var camera = go.GetComponent<Camera>();
					if (camera != null && camera.isActiveAndEnabled && go.tag == "MainCamera")
					{
						return camera;
					}
				}
				return null;
			}
		}

		public float fieldOfView { get; set; } = 60f;
		public DepthTextureMode depthTextureMode { get; set; }
		/// <summary>
		/// Always Screen.width over Screen.height, with no setter; Unity's Camera.aspect can be
		/// set.
		/// </summary>
		public float aspect { get { return (float)Screen.width / Screen.height; } }

		// Viewport (0..1) to a world ray through the camera's perspective frustum.
		public Ray ViewportPointToRay(Vector3 position)
		{
			float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			var local = new Vector3((position.x * 2f - 1f) * h * aspect, (position.y * 2f - 1f) * h, 1f);
			// The ray starts at the camera's position and always uses perspective. In Unity a
			// perspective camera's ray starts on the near clip plane, and an orthographic camera
			// gives parallel rays.
			return new Ray(transform.position, transform.rotation * local);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return ViewportPointToRay(new Vector3(position.x / Screen.width, position.y / Screen.height, 0f));
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			if (local.z == 0f)
			{
				return new Vector3(0.5f, 0.5f, 0f);
			}
			return new Vector3(local.x / (local.z * h * aspect) * 0.5f + 0.5f, local.y / (local.z * h) * 0.5f + 0.5f, local.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}

		// The inverse of WorldToScreenPoint: the point position.z in front of the camera under the screen point.
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			float z = position.z;
			var local = new Vector3((position.x / Screen.width * 2f - 1f) * h * aspect * z, (position.y / Screen.height * 2f - 1f) * h * z, z);
			return transform.position + transform.rotation * local;
		}
	}

	// Sorting layers by name and id: "Default" is 0, other names get ids as they are first named.
	internal static class SortingLayerTable
	{
		private static readonly List<string> names = new List<string> { "Default" };

		internal static int NameToID(string name)
		{
			int id = names.IndexOf(name);
			if (id < 0)
			{
				// Unity never adds a sorting layer by naming it, since its layers come from the
				// project settings; here an unknown name is added and gets the next id.
				names.Add(name);
				id = names.Count - 1;
			}
			return id;
		}

		internal static string IDToName(int id) { return id >= 0 && id < names.Count ? names[id] : string.Empty; }
	}

	public struct SortingLayer
	{
		public static int NameToID(string name) { return SortingLayerTable.NameToID(name); }
	}

	public class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
		public float scaleFactor { get; set; } = 1f;
		public int sortingOrder { get; set; }
		public bool overrideSorting { get; set; }
		public float planeDistance { get; set; } = 100f;
		public int sortingLayerID { get; set; }
		public string sortingLayerName { get { return SortingLayerTable.IDToName(sortingLayerID); } set { sortingLayerID = SortingLayerTable.NameToID(value); } }
		public bool isRootCanvas { get { return transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null; } }
	}

	public class CanvasGroup : Behaviour
	{
		[SerializeField] private float m_Alpha = 1f;
		[SerializeField] private bool m_Interactable = true;
		[SerializeField] private bool m_BlocksRaycasts = true;

		public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
	}

	public class RuntimeAnimatorController : Object
	{
		[SerializeField] private AnimationClip[] m_AnimationClips = new AnimationClip[0];

		// Unity's editor authors a controller asset with its clips; here the host does.
		public RuntimeAnimatorController(params AnimationClip[] clips)
		{
			m_AnimationClips = clips;
		}

		public AnimationClip[] animationClips { get { return m_AnimationClips; } }
	}

	public enum AnimatorControllerParameterType
	{
		Float = 1,
		Int = 3,
		Bool = 4,
		Trigger = 9
	}

	public class AnimatorControllerParameter
	{
		public string name { get; set; }
		public AnimatorControllerParameterType type { get; set; }
		public int nameHash { get { return Animator.StringToHash(name); } }
	}

	public struct AnimatorStateInfo
	{
		internal int nameHash;
		internal string name;

		public float normalizedTime { get; internal set; }

		// True for the state's own name or for its path ("Layer.State").
		public bool IsName(string name)
		{
			return this.name != null && (name == this.name || name.EndsWith("." + this.name) || this.name.EndsWith("." + name))
				|| Animator.StringToHash(name) == nameHash;
		}
	}

	// Keeps its parameters; plays nothing.
	public class Animator : Behaviour
	{
		[System.NonSerialized] private readonly Dictionary<int, object> values = new Dictionary<int, object>();

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public bool isInitialized { get { return runtimeAnimatorController != null && gameObject.activeInHierarchy; } }
		/// <summary>
		/// Always empty here, so parameterCount is always 0; Unity lists the controller's
		/// parameters.
		/// </summary>
		public AnimatorControllerParameter[] parameters { get { return new AnimatorControllerParameter[0]; } }
		public int parameterCount { get { return parameters.Length; } }

		// The state last played: it has no clip to time it here, so it is done at once unless played from a given time.
		[System.NonSerialized] private AnimatorStateInfo state;

		/// <summary>
		/// The layer index is ignored, so every layer reports the one state last played; Unity
		/// keeps a state per layer.
		/// </summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return state; }

		public bool GetBool(int id)
		{
			object value;
			return values.TryGetValue(id, out value) && value is bool && (bool)value;
		}

		public static int StringToHash(string name) { return Shader.PropertyToID(name); }

		public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
		public void SetBool(int id, bool value) { values[id] = value; }
		public void SetInteger(string name, int value) { values[StringToHash(name)] = value; }
		public void SetInteger(int id, int value) { values[id] = value; }
		public void SetFloat(string name, float value) { values[StringToHash(name)] = value; }
		public void SetFloat(int id, float value) { values[id] = value; }
		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
		/// <summary>
		/// The trigger stays set until ResetTrigger; in Unity a transition that consumes it clears
		/// it.
		/// </summary>
		public void SetTrigger(int id) { values[id] = true; }
		public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
		public void ResetTrigger(int id) { values.Remove(id); }
		/// <summary>
		/// Unity's default normalizedTime is negative infinity, which keeps the state's current
		/// time. Here it is 1, so the state reads as finished at once.
		/// </summary>
		public void Play(string stateName) { Play(stateName, -1, 1f); }
		public void Play(string stateName, int layer) { Play(stateName, layer, 1f); }
		public void Play(int stateNameHash) { Play(stateNameHash, -1, 1f); }
		public void Play(int stateNameHash, int layer, float normalizedTime) { state = new AnimatorStateInfo { nameHash = stateNameHash, normalizedTime = normalizedTime }; }

		public void Play(string stateName, int layer, float normalizedTime)
		{
			state = new AnimatorStateInfo { nameHash = StringToHash(stateName), name = stateName, normalizedTime = normalizedTime };
		}
	}

	public enum PlayMode
	{
		StopSameLayer = 0,
		StopAll = 4
	}

	// A clip's playing state: it plays once, for the clip's length of game time.
	public class AnimationState
	{
		internal AnimationClip clip;
		internal string name;
		private bool playing;
		private float startTime;

		public int layer { get; set; }
		public float weight { get; set; }
		private float length { get { return clip == null ? 0f : clip.length; } }

		public bool enabled
		{
			get { return playing && Time.time - startTime <= length; }
			set
			{
				playing = value;
				startTime = Time.time;
			}
		}

		public float normalizedTime
		{
			get { return length > 0f ? (Time.time - startTime) / length : 1f; }
			set { startTime = Time.time - value * length; }
		}
	}


	public class Animation : Behaviour, IEnumerable
	{
		[System.NonSerialized] private readonly List<AnimationState> states = new List<AnimationState>();

		public AnimationClip clip { get; set; }
		public bool isPlaying { get { return states.Exists(s => s.enabled); } }
		public AnimationState this[string name] { get { return states.Find(s => s.name == name); } }

		public bool Play()
		{
			if (clip == null)
			{
				return false;
			}
			if (this[clip.name] == null)
			{
				AddClip(clip, clip.name);
			}
			return Play(clip.name);
		}

		public bool Play(string animation) { return Start(animation, PlayMode.StopSameLayer); }

		private bool Start(string animation, PlayMode mode)
		{
			AnimationState state = this[animation];
			if (state == null)
			{
				return false;
			}
			foreach (AnimationState other in states)
			{
				if (other != state && (mode == PlayMode.StopAll || other.layer == state.layer))
				{
					other.enabled = false;
				}
			}
			state.enabled = true;
			state.weight = 1f;
			return true;
		}

		// Headless, the fade takes no time: the clip plays at once.
		public void CrossFade(string animation, float fadeLength, PlayMode mode) { Start(animation, mode); }

		/// <summary>
		/// fadeLength is ignored: the weight jumps to targetWeight at once, where Unity fades it
		/// over fadeLength seconds.
		/// </summary>
		public void Blend(string animation, float targetWeight, float fadeLength)
		{
			AnimationState state = this[animation];
			if (state != null)
			{
				if (!state.enabled && targetWeight > 0f)
				{
					state.enabled = true;
				}
				state.weight = targetWeight;
			}
		}

		public bool IsPlaying(string name)
		{
			AnimationState state = this[name];
			return state != null && state.enabled;
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			RemoveClip(newName);
			states.Add(new AnimationState { clip = clip, name = newName });
		}

		public void RemoveClip(AnimationClip clip) { states.RemoveAll(s => s.clip == clip); }
		public void RemoveClip(string clipName) { states.RemoveAll(s => s.name == clipName); }

		public AnimationClip GetClip(string name)
		{
			AnimationState state = this[name];
			return state == null ? null : state.clip;
		}

		public void Stop()
		{
			foreach (AnimationState state in states)
			{
				state.enabled = false;
			}
		}

		public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }
	}

	public enum ParticleSystemStopBehavior
	{
		StopEmittingAndClear = 0,
		StopEmitting = 1
	}

	public class ParticleSystem : Component
	{
		[System.Serializable]
		public struct MinMaxGradient
		{
			public MinMaxGradient(Color color) : this()
			{
				this.color = colorMin = colorMax = color;
			}

			public Color color { get; set; }
			public Color colorMin { get; set; }
			public Color colorMax { get; set; }

			public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
		}

		// Like Unity's, the modules are views that read and write their particle system.
		public struct MainModule
		{
			private readonly ParticleSystem system;

			internal MainModule(ParticleSystem system) { this.system = system; }

			public MinMaxGradient startColor { get { return system.m_StartColor; } set { system.m_StartColor = value; } }
		}

		public struct ColorBySpeedModule
		{
			private readonly ParticleSystem system;

			internal ColorBySpeedModule(ParticleSystem system) { this.system = system; }

			public bool enabled { get { return system.m_ColorBySpeedEnabled; } set { system.m_ColorBySpeedEnabled = value; } }
			public MinMaxGradient color { get { return system.m_ColorBySpeed; } set { system.m_ColorBySpeed = value; } }
		}

		[System.NonSerialized] private bool playing;
		[SerializeField] private MinMaxGradient m_StartColor = Color.white;
		[SerializeField] private bool m_ColorBySpeedEnabled;
		[SerializeField] private MinMaxGradient m_ColorBySpeed = Color.white;

		public MainModule main { get { return new MainModule(this); } }
		public ColorBySpeedModule colorBySpeed { get { return new ColorBySpeedModule(this); } }
		public bool isPlaying { get { return playing; } }
		/// <summary>
		/// Play and Stop act on this system alone; Unity's Play() and Stop() include child systems
		/// by default.
		/// </summary>
		public void Play() { playing = true; }
		public void Stop() { playing = false; }
		/// <summary>
		/// No particles exist here, so there is nothing to clear; Unity's Clear removes every live
		/// particle.
		/// </summary>
		public void Clear() { }

		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
		{
			foreach (ParticleSystem system in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this })
			{
				system.Stop();
				if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
				{
					system.Clear();
				}
			}
		}
	}

	public class AudioSource : Behaviour
	{
		[System.NonSerialized] private bool playing;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public float time { get; set; }
		/// <summary>
		/// Stays true after Play until Stop, even when loop is false, and time never advances.
		/// Unity's becomes false once a non-looping clip ends.
		/// </summary>
		public bool isPlaying { get { return playing; } }
		public void Play() { playing = clip != null; }
		public void Stop() { playing = false; }
	}
}
