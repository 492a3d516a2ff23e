/*
 * Helpers that raise a property-changed event only when a value actually changes, each returning
 * whether it raised.
 */
using System;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
    public static class PropertyChangedUtil
    {
        /// <summary>
        /// A comparer that returns true means the values are equal, and nothing happens. Otherwise
        /// the field is assigned before the handler runs, so listeners see the new value; a null
        /// handler still updates the field.
        /// </summary>
        public static bool RaiseIf<T>(object sender, EventHandler<PropertyChangedArgs> handler, ref T field, T value, Func<T, T, bool> comparer, string propertyName)
        {
            if (!comparer(field, value))
            {
                field = value;
                handler?.Invoke(sender, new PropertyChangedArgs(propertyName));
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Counts as changed when exactly one side is null, or both hold values that differ by the
        /// default comparer; two nulls are equal.
        /// </summary>
        public static bool RaiseIf<T>(object sender, EventHandler<PropertyChangedArgs> handler, ref Nullable<T> field, Nullable<T> value, string propertyName) where T : struct
        {
            if ((field.HasValue && value.HasValue && !EqualityComparer<T>.Default.Equals(field.Value, value.Value)) ||
                (field.HasValue != value.HasValue))

            {
                field = value;
                handler?.Invoke(sender, new PropertyChangedArgs(propertyName));
                return true;
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// For values computed elsewhere: raises when the comparer says they differ, but stores
        /// nothing.
        /// </summary>
        public static bool RaiseIfComputedChanged<T>(object sender, EventHandler<PropertyChangedArgs> handler, T oldValue, T newValue, Func<T, T, bool> comparer, string propertyName)
        {
            if (!comparer(oldValue, newValue))
            {
                handler?.Invoke(sender, new PropertyChangedArgs(propertyName));
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    public class PropertyChangedArgs : EventArgs
    {
        public readonly string PropertyName;

        public PropertyChangedArgs(string propertyName)
        {
            PropertyName = propertyName;
        }
    }
}
