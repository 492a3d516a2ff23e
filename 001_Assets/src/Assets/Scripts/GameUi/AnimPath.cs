/*
 * Keeps one AnimPath component per object and drives it from Update. Animate copies the nodes and
 * captures the object's current state as the start; each step then passes every node whose time
 * has come and blends from the last reached state toward the next node. Reaching the last node, or
 * a cancel, replacement, disable or destroy, stops the path and clears the nodes and callback, and
 * the PathFlags decide whether onFinish still runs. Transforms are handled in world space unless
 * the Local flags are set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>Moves a game object along a path of nodes (position, rotation, scale, colour, texture offset and scale),
	/// each reached at its time from the start of the path, then calls back.</summary>
	public class AnimPath : MonoBehaviour
	{
		/// <summary>The fields a node animates; None and Default: the fields given to the node.</summary>
		[Flags]
		public enum FieldFlags
		{
			None = 0,
			Default = 0,
			Position = 1,
			Rotation = 2,
			Scale = 4,
			Color = 8,
			TextureOffsetScale = 16,
		}

		[Flags]
		public enum PathFlags
		{
			Default = 0,
			/// <summary>
			/// The CallFinishOn flags choose which other endings still invoke onFinish; reaching
			/// the last node always does.
			/// </summary>
			CallFinishOnAppend = 1,
			CallFinishOnCancel = 2,
			CallFinishOnDestroy = 4,
			CallFinishOnDisable = 8,
			DestroyOnDisable = 16,
			DisallowAppend = 32,
			PositionLocal = 64,
			RotationLocal = 128,
		}

		public struct Node
		{
			public Vector3 position;
			public Quaternion rotation;
			public Vector3 scale;
			public Color color;
			public Vector2 textureOffset;
			public Vector2 textureScale;
			public Transform follow;
			/// <summary>Seconds from the start of the path at which this node is reached.</summary>
			public float time;
			public FieldFlags fields;

			public Node(Vector3 position, float time, FieldFlags fields = FieldFlags.Default)
				: this(time, fields, FieldFlags.Position)
			{
				this.position = position;
			}

			public Node(Vector3 position, Quaternion rotation, float time, FieldFlags fields = FieldFlags.Default)
				: this(time, fields, FieldFlags.Position | FieldFlags.Rotation)
			{
				this.position = position;
				this.rotation = rotation;
			}

			public Node(Vector3 position, Quaternion rotation, Vector3 scale, float time, FieldFlags fields = FieldFlags.Default)
				: this(time, fields, FieldFlags.Position | FieldFlags.Rotation | FieldFlags.Scale)
			{
				this.position = position;
				this.rotation = rotation;
				this.scale = scale;
			}

			public Node(Vector3 position, Quaternion rotation, Vector3 scale, Vector2 textureOffset, Vector2 textureScale, float time)
				: this(time, FieldFlags.Default, FieldFlags.Position | FieldFlags.Rotation | FieldFlags.Scale | FieldFlags.TextureOffsetScale)
			{
				this.position = position;
				this.rotation = rotation;
				this.scale = scale;
				this.textureOffset = textureOffset;
				this.textureScale = textureScale;
			}

			public Node(Color color, Vector3 scale, float time)
				: this(time, FieldFlags.Default, FieldFlags.Color | FieldFlags.Scale)
			{
				this.color = color;
				this.scale = scale;
			}

			/// <summary>A node that goes where a transform is (read each frame).</summary>
			public Node(Transform follow, float time, FieldFlags fields = FieldFlags.Default)
				: this(time, fields, FieldFlags.Position | FieldFlags.Rotation | FieldFlags.Scale)
			{
				this.follow = follow;
			}

			/// <summary>
			/// Every field starts at a neutral value (zero position, identity rotation, unit scale,
			/// white, untiled texture), so a field that is animated but not set by the chosen
			/// constructor blends toward these.
			/// </summary>
			private Node(float time, FieldFlags fields, FieldFlags given)
			{
				position = Vector3.zero;
				rotation = Quaternion.identity;
				scale = Vector3.one;
				color = Color.white;
				textureOffset = Vector2.zero;
				textureScale = Vector2.one;
				follow = null;
				this.time = time;
				// An explicit fields value replaces the constructor's own list; for example, new
				// Node(position, 1f, FieldFlags.Position | FieldFlags.Scale) also scales the
				// object toward unit scale.
				this.fields = fields == FieldFlags.Default ? given : fields;
			}
		}

		private readonly List<Node> nodes = new List<Node>();
		/// <summary>
		/// The state the current segment starts from: the object as captured at start, or just
		/// after the last node was reached.
		/// </summary>
		private Node from;
		private int nodeIndex;
		private float startTime;
		private float segmentStart;
		private Action onFinish;
		private PathFlags flags;
		private bool running;

		/// <summary>The time (Time.time) at which the path ends.</summary>
		public float FinishTime { get; private set; }

		public static AnimPath Animate(GameObject obj, Vector3 position, Quaternion rotation, float time, Action onFinish = null, PathFlags flags = PathFlags.Default)
		{
			return Animate(obj, new[] { new Node(position, rotation, time) }, onFinish, flags);
		}

		public static AnimPath Animate(GameObject obj, params Node[] path)
		{
			return Animate(obj, path, null, PathFlags.Default);
		}

		public static AnimPath Animate(GameObject obj, IEnumerable<Node> path, Action onFinish = null, PathFlags flags = PathFlags.Default)
		{
			if (!XDebug.Verify(obj != null && path != null))
			{
				return null;
			}
			AnimPath anim = obj.GetComponent<AnimPath>();
			if (anim == null)
			{
				anim = obj.AddComponent<AnimPath>();
			}
			else if (anim.running)
			{
				// When a running path is replaced, its callback is read before stop clears it. The
				// callback runs only with CallFinishOnAppend, before the new path starts from
				// wherever the old one left the object.
				bool callOld = (anim.flags & PathFlags.CallFinishOnAppend) != 0;
				Action old = anim.onFinish;
				anim.stop();
				if (callOld)
				{
					old?.Invoke();
				}
			}
			anim.start(path, onFinish, flags);
			return anim;
		}

		/// <summary>Stops the path of an object, leaving it where it is or putting it at the path's end.</summary>
		public static void Cancel(GameObject obj, bool cancelAtDestination = false)
		{
			AnimPath anim = GetActive(obj);
			if (anim == null)
			{
				return;
			}
			if (cancelAtDestination && anim.nodes.Count > 0)
			{
				// Passing the last node as both ends with factor 1 snaps every field that node
				// animates to its target.
				anim.apply(anim.nodes[anim.nodes.Count - 1], anim.nodes[anim.nodes.Count - 1], 1f);
			}
			bool call = (anim.flags & PathFlags.CallFinishOnCancel) != 0;
			Action finish = anim.onFinish;
			anim.stop();
			if (call)
			{
				finish?.Invoke();
			}
		}

		/// <summary>Stops this path (see the static Cancel).</summary>
		public void Cancel(bool cancelAtDestination)
		{
			Cancel(gameObject, cancelAtDestination);
		}

		/// <summary>The running path of an object, or null.</summary>
		public static AnimPath GetActive(GameObject obj)
		{
			AnimPath anim = obj != null ? obj.GetComponent<AnimPath>() : null;
			return anim != null && anim.running ? anim : null;
		}

		public static bool IsAnimating(GameObject obj)
		{
			return GetActive(obj) != null;
		}

		private void start(IEnumerable<Node> path, Action onFinish, PathFlags flags)
		{
			nodes.Clear();
			nodes.AddRange(path);
			this.onFinish = onFinish;
			this.flags = flags;
			// The start state is taken before the first step, so the path always blends from where
			// the object is now.
			from = capture();
			nodeIndex = 0;
			startTime = Time.time;
			segmentStart = 0f;
			// Node times count from the path start, so the last one is the path's length; nodes at
			// 0.2, 0.5 and 1.0 started at Time.time 10 give FinishTime 11.
			FinishTime = startTime + (nodes.Count > 0 ? nodes[nodes.Count - 1].time : 0f);
			running = true;
			// Update only runs while the component is enabled, and disabling it ends a path, so a
			// new path turns it back on.
			enabled = true;
			// Stepping at once applies nodes at time 0 in this frame; an empty path finishes here,
			// invoking onFinish before Animate returns.
			step();
		}

		private void stop()
		{
			running = false;
			onFinish = null;
			nodes.Clear();
		}

		private void Update()
		{
			if (running)
			{
				step();
			}
		}

		private void step()
		{
			float t = Time.time - startTime;
			// Each node whose time has passed is applied in full and becomes the new start, so a
			// long frame still passes through every node in order.
			while (nodeIndex < nodes.Count && t >= nodes[nodeIndex].time)
			{
				apply(from, nodes[nodeIndex], 1f);
				from = capture();
				segmentStart = nodes[nodeIndex].time;
				nodeIndex++;
			}
			if (nodeIndex >= nodes.Count)
			{
				// The callback is taken and the path is stopped before the callback runs, so it
				// may start a new path on this object without that path being cleared.
				Action finish = onFinish;
				stop();
				finish?.Invoke();
				return;
			}
			Node to = nodes[nodeIndex];
			float length = to.time - segmentStart;
			// With nodes at 0.5 and 1.0 and t = 0.75, the first node is reached and the segment
			// runs from 0.5 over 0.5 s, so f = 0.25 / 0.5 = 0.5. A zero-length segment jumps
			// straight to its node.
			apply(from, to, length > 0f ? Mathf.Clamp01((t - segmentStart) / length) : 1f);
		}

		// The object's current state, as a node with every field.
		private Node capture()
		{
			bool localPos = (flags & PathFlags.PositionLocal) != 0;
			bool localRot = (flags & PathFlags.RotationLocal) != 0;
			var node = new Node(localPos ? transform.localPosition : transform.position, localRot ? transform.localRotation : transform.rotation,
				transform.localScale, 0f, FieldFlags.Position | FieldFlags.Rotation | FieldFlags.Scale | FieldFlags.Color | FieldFlags.TextureOffsetScale);
			// Colour comes from a UI Graphic when there is one, otherwise from the renderer's
			// shared material; texture offset and scale come only from the renderer.
			var graphic = GetComponent<UnityEngine.UI.Graphic>();
			var renderer = GetComponent<Renderer>();
			if (graphic != null)
			{
				node.color = graphic.color;
			}
			else if (renderer != null && renderer.sharedMaterial != null)
			{
				node.color = renderer.sharedMaterial.color;
			}
			if (renderer != null && renderer.sharedMaterial != null)
			{
				node.textureOffset = renderer.sharedMaterial.mainTextureOffset;
				node.textureScale = renderer.sharedMaterial.mainTextureScale;
			}
			return node;
		}

		private void apply(Node a, Node b, float f)
		{
			FieldFlags fields = b.fields;
			// A following node reads the target transform's world position, rotation and local
			// scale on every call, so the path tracks it while it moves.
			Vector3 pos = b.follow != null ? b.follow.position : b.position;
			Quaternion rot = b.follow != null ? b.follow.rotation : b.rotation;
			Vector3 sca = b.follow != null ? b.follow.localScale : b.scale;
			if ((fields & FieldFlags.Position) != 0)
			{
				Vector3 p = Vector3.Lerp(a.position, pos, f);
				if ((flags & PathFlags.PositionLocal) != 0) transform.localPosition = p; else transform.position = p;
			}
			if ((fields & FieldFlags.Rotation) != 0)
			{
				Quaternion r = Quaternion.Slerp(a.rotation, rot, f);
				if ((flags & PathFlags.RotationLocal) != 0) transform.localRotation = r; else transform.rotation = r;
			}
			if ((fields & FieldFlags.Scale) != 0)
			{
				transform.localScale = Vector3.Lerp(a.scale, sca, f);
			}
			if ((fields & FieldFlags.Color) != 0)
			{
				Color c = Color.Lerp(a.color, b.color, f);
				var graphic = GetComponent<UnityEngine.UI.Graphic>();
				var renderer = GetComponent<Renderer>();
				// A Graphic is tinted in preference to a Renderer. Renderer.material gives this
				// renderer its own material instance, so other users of the shared material are
				// not changed.
				if (graphic != null) graphic.color = c;
				else if (renderer != null) renderer.material.color = c;
			}
			if ((fields & FieldFlags.TextureOffsetScale) != 0)
			{
				var renderer = GetComponent<Renderer>();
				if (renderer != null)
				{
					renderer.material.mainTextureOffset = Vector2.Lerp(a.textureOffset, b.textureOffset, f);
					renderer.material.mainTextureScale = Vector2.Lerp(a.textureScale, b.textureScale, f);
				}
			}
		}

		private void OnDisable()
		{
			if (!running)
			{
				return;
			}
			// Disabling ends a running path, which does not resume on re-enable. The flags choose
			// whether the callback runs and whether this component then removes itself.
			bool call = (flags & PathFlags.CallFinishOnDisable) != 0;
			bool destroy = (flags & PathFlags.DestroyOnDisable) != 0;
			Action finish = onFinish;
			stop();
			if (call)
			{
				finish?.Invoke();
			}
			if (destroy)
			{
				Destroy(this);
			}
		}

		private void OnDestroy()
		{
			if (running && (flags & PathFlags.CallFinishOnDestroy) != 0)
			{
				Action finish = onFinish;
				stop();
				finish?.Invoke();
			}
		}
	}
}
