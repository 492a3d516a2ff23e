/*
 * Event data for a collection change, carrying only which kind of change happened.
 */
using System;

namespace BrisaTec.Ccg
{
    public class CollectionChangedArgs : EventArgs
    {
        public readonly CollectionChangeType Type;

        public CollectionChangedArgs(CollectionChangeType changeType)
        {
            Type = changeType;
        }
    }
}
