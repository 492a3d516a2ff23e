/*
 * Lets a coroutine wait on several yield instructions at once and go on as soon as one of them
 * finishes.
 */
using System.Collections;

namespace BrisaTec.Ccg
{
	/// <summary>Waits until any one of the instructions is done waiting.</summary>
	public class AnyYieldInstruction : IYieldInstruction, IEnumerator
	{
		private readonly IYieldInstruction[] instructions;

		public AnyYieldInstruction(params IYieldInstruction[] instructions)
		{
			this.instructions = instructions;
		}

		public bool keepWaiting
		{
			get
			{
				foreach (IYieldInstruction instruction in instructions)
				{
					// A null entry counts as finished; with an empty array the loop never returns
					// false, so waiting never ends.
					if (instruction == null || !instruction.keepWaiting)
					{
						return false;
					}
				}
				return true;
			}
		}

		object IEnumerator.Current { get { return null; } }
		bool IEnumerator.MoveNext() { return keepWaiting; }
		void IEnumerator.Reset() { }
	}
}
