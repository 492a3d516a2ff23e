/*
 * Selection modes; None is zero, so a field left unset means no selection.
 */
namespace BrisaTec.Ccg {
	using System;

	public enum SelectionMode {
		None,
		Single,
		Toggle
	}
}
