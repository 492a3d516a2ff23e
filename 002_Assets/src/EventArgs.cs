using System;

// It is typical to suffix the types that extend from
// * EventArgs: "EventArgs"
// * Delegate: "EventHandler"

namespace BrisaTec
{
    // Make sure to extend from the base `EventArgs` class
    public class ErrorArgs : EventArgs
    {
        // Very importantly we make these fields immutable.
        // This ensures that they don't change once it has been fired.
        // The following would lead to an error: `msg.Message = "I am not immutable";`

        public readonly string Message;
        public readonly string File;
        public readonly int Line;

        /// <summary>
        /// Arguments are stored unchecked, so null strings and zero or negative lines pass through
        /// and handlers must tolerate them.
        /// </summary>
        public ErrorArgs(string message, string file, int line)
        {
            Message = message;
            File = file;
            Line = line;
        }
    }
}
