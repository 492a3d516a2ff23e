// Stand-in for Unity's drawing, sound and animation components (Renderer, Camera, Canvas, Animator, ParticleSystem, AudioSource, ...): they keep their values and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField] private Material m_Material;
		[SerializeField] private bool m_Enabled = true;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public Material sharedMaterial { get { return m_Material; } set { m_Material = value; } }
		public int sortingOrder { get; set; }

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

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class Camera : Behaviour
	{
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
		public float aspect { get { return (float)Screen.width / Screen.height; } }

		// Viewport (0..1) to a world ray through the camera's perspective frustum.
		public Ray ViewportPointToRay(Vector3 position)
		{
			float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			var local = new Vector3((position.x * 2f - 1f) * h * aspect, (position.y * 2f - 1f) * h, 1f);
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
	}

	public class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
		public float scaleFactor { get; set; } = 1f;
		public int sortingOrder { get; set; }
		public bool overrideSorting { get; set; }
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
	}

	// Keeps its parameters; plays nothing.
	public class Animator : Behaviour
	{
		[System.NonSerialized] private readonly Dictionary<int, object> values = new Dictionary<int, object>();

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public bool isInitialized { get { return runtimeAnimatorController != null && gameObject.activeInHierarchy; } }
		public AnimatorControllerParameter[] parameters { get { return new AnimatorControllerParameter[0]; } }

		public static int StringToHash(string name) { return Shader.PropertyToID(name); }

		public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
		public void SetBool(int id, bool value) { values[id] = value; }
		public void SetInteger(string name, int value) { values[StringToHash(name)] = value; }
		public void SetInteger(int id, int value) { values[id] = value; }
		public void SetFloat(string name, float value) { values[StringToHash(name)] = value; }
		public void SetFloat(int id, float value) { values[id] = value; }
		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
		public void SetTrigger(int id) { values[id] = true; }
		public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
		public void ResetTrigger(int id) { values.Remove(id); }
		public void Play(string stateName) { }
		public void Play(string stateName, int layer) { }
		public void Play(int stateNameHash, int layer, float normalizedTime) { }
		public void Play(string stateName, int layer, float normalizedTime) { }
	}

	public class Animation : Behaviour
	{
		public AnimationClip clip { get; set; }
		public bool isPlaying { get { return false; } }
		public bool Play() { return clip != null; }
		public void Stop() { }
	}

	public class ParticleSystem : Component
	{
		[System.NonSerialized] private bool playing;

		public bool isPlaying { get { return playing; } }
		public void Play() { playing = true; }
		public void Stop() { playing = false; }
		public void Clear() { }
	}

	public class AudioSource : Behaviour
	{
		[System.NonSerialized] private bool playing;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool isPlaying { get { return playing; } }
		public void Play() { playing = clip != null; }
		public void Stop() { playing = false; }
	}
}
