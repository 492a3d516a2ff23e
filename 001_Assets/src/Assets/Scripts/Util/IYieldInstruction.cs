/*
 * Mirrors the keepWaiting property of Unity's CustomYieldInstruction.
 */
namespace BrisaTec.Ccg {
	public interface IYieldInstruction {
		bool keepWaiting { get; }
	}
}
