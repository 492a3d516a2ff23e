// Stand-in for Unity's UnityEngine.MonoBehaviour, Coroutine and the yield instructions: scripts and their coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awakened;
		[NonSerialized] internal bool started;
		[NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			var coroutine = new Coroutine(this, routine);
			coroutines.Add(coroutine);
			EngineLoop.Coroutines.Add(coroutine);
			coroutine.Run();
			return coroutine;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
			{
				routine.Stop();
			}
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.routine == routine)
				{
					c.Stop();
				}
			}
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				c.Stop();
			}
		}

		// Calls the script's method of that name (public or not, no arguments) after time seconds.
		public void Invoke(string methodName, float time)
		{
			System.Reflection.MethodInfo method = GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (method == null)
			{
				Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called.");
				return;
			}
			StartCoroutine(invokeAfter(method, time));
		}

		private IEnumerator invokeAfter(System.Reflection.MethodInfo method, float time)
		{
			// With a time of 0 or less there is no wait, so the method runs at once inside the
			// Invoke call; Unity runs an Invoke later, not during the call. Because it runs as a
			// coroutine here, StopAllCoroutines also cancels it, which in Unity takes
			// CancelInvoke.
			if (time > 0f)
			{
				yield return new WaitForSeconds(time);
			}
			method.Invoke(this, null);
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		private object waitingFor;
		private int yieldFrame;
		private double resumeAt;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
			stack.Push(routine);
		}

		internal void Stop()
		{
			done = true;
			owner.coroutines.Remove(this);
		}

		// Whether what the routine last yielded lets it go on in this phase of the frame.
		internal bool Ready(bool endOfFrame)
		{
			if (waitingFor is WaitForEndOfFrame)
			{
				return endOfFrame;
			}
			if (endOfFrame || Time.frameCount <= yieldFrame)
			{
				return false;
			}
			if (waitingFor is WaitForSeconds)
			{
				return EngineLoop.time >= resumeAt;
			}
			if (waitingFor is WaitForSecondsRealtime)
			{
				return EngineLoop.unscaledTime >= resumeAt;
			}
			if (waitingFor is Coroutine)
			{
				return ((Coroutine)waitingFor).done;
			}
			if (waitingFor is AsyncOperation)
			{
				return ((AsyncOperation)waitingFor).isDone;
			}
			// WaitForFixedUpdate, null and any other value reach this line and resume on a later
			// frame; Unity resumes a WaitForFixedUpdate after the next FixedUpdate.
			return true;
		}

		// Runs the routine (and the routines it yields) up to its next wait.
		internal void Run()
		{
			while (!done)
			{
				IEnumerator top = stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Stop();
					return;
				}
				if (!moved)
				{
					stack.Pop();
					if (stack.Count == 0)
					{
						Stop();
					}
					continue;
				}
				object yielded = top.Current;
				if (yielded is IEnumerator)
				{
					stack.Push((IEnumerator)yielded);
					continue;
				}
				waitingFor = yielded;
				yieldFrame = Time.frameCount;
				if (yielded is WaitForSeconds)
				{
					resumeAt = EngineLoop.time + ((WaitForSeconds)yielded).seconds;
				}
				else if (yielded is WaitForSecondsRealtime)
				{
					resumeAt = EngineLoop.unscaledTime + ((WaitForSecondsRealtime)yielded).waitTime;
				}
				return;
			}
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public sealed class WaitForSecondsRealtime : YieldInstruction
	{
		public float waitTime { get; set; }

		public WaitForSecondsRealtime(float time)
		{
			waitTime = time;
		}
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		private readonly Func<bool> predicate;

		public WaitUntil(Func<bool> predicate)
		{
			this.predicate = predicate;
		}

		public override bool keepWaiting { get { return !predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		private readonly Func<bool> predicate;

		public WaitWhile(Func<bool> predicate)
		{
			this.predicate = predicate;
		}

		public override bool keepWaiting { get { return predicate(); } }
	}
}
