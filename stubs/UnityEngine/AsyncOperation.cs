// Stand-in for Unity's UnityEngine.AsyncOperation: work that a coroutine can wait on until it is done.
using System.Threading.Tasks;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal bool done;
		internal Task task;

		public bool isDone { get { return done || (task != null && task.IsCompleted); } }
		public float progress { get { return isDone ? 1f : 0f; } }
	}
}
