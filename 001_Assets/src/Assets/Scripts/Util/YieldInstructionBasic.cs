using System.Collections;

namespace BrisaTec.Ccg
{
	/// <summary>A coroutine waits on it while keepWaiting is true; its owner sets it false when the wait is over.</summary>
	public class YieldInstructionBasic : IYieldInstruction, IEnumerator
	{
		public YieldInstructionBasic(bool keepWaiting)
		{
			this.keepWaiting = keepWaiting;
		}

		public bool keepWaiting { get; set; }

		object IEnumerator.Current { get { return null; } }
		bool IEnumerator.MoveNext() { return keepWaiting; }
		void IEnumerator.Reset() { }
	}
}
