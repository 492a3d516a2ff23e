/*
 * The relation of one side to another; Invalid is zero, the default value.
 */
namespace BrisaTec.Ccg {

	public enum Relation {
		Invalid,
		Owner,
		Ally,
		Opponent,
		OpponentAlly
	}
}
