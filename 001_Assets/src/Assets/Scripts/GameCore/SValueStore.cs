/*
 * An IDictionary whose backing dictionary is made on first write, so a store that is never written
 * allocates nothing. Every read goes through a shared empty dictionary while none exists, and
 * Count, ContainsKey, Remove and TryGetValue check for null themselves. Being a struct, a copy
 * taken before the first write does not see the dictionary that a later write makes on the
 * original, while copies taken after it share one dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Named values kept by a card, a player or a pending decision (e.g. "CastingChoice"), read by expressions.
	/// A value type holding a dictionary made on first write; an empty store holds nothing.
	/// </summary>
	[Serializable]
	public struct SValueStore : IDictionary<string, object>
	{
		public Dictionary<string, object> values;

		/// <summary>
		/// Assigns the field on first use, which changes this struct, so writes have to go through
		/// the variable that holds the store and not through a temporary copy.
		/// </summary>
		Dictionary<string, object> writable => values ?? (values = new Dictionary<string, object>());
		/// <summary>
		/// The shared empty instance is only ever reached through reads, so it stays empty for
		/// every store.
		/// </summary>
		IDictionary<string, object> readable => (IDictionary<string, object>)values ?? emptyValues;
		static readonly Dictionary<string, object> emptyValues = new Dictionary<string, object>();

		public object this[string key]
		{
			// On a key that is not there, empty store included, this throws KeyNotFoundException
			// as a dictionary does; TryGetValue is the way to probe.
			get => readable[key];
			set => writable[key] = value;
		}

		public ICollection<string> Keys => readable.Keys;
		public ICollection<object> Values => readable.Values;
		public int Count => values == null ? 0 : values.Count;
		public bool IsReadOnly => false;

		public void Add( string key, object value ) => writable.Add( key, value );
		public bool ContainsKey( string key ) => values != null && values.ContainsKey( key );
		public bool Remove( string key ) => values != null && values.Remove( key );

		public bool TryGetValue( string key, out object value )
		{
			if ( values == null )
			{
				value = null;
				return false;
			}
			return values.TryGetValue( key, out value );
		}

		public void Add( KeyValuePair<string, object> item ) => writable.Add( item.Key, item.Value );
		/// <summary>
		/// Keeps the now empty dictionary, and a store that never had one stays without one.
		/// </summary>
		public void Clear() => values?.Clear();
		public bool Contains( KeyValuePair<string, object> item ) => readable.Contains( item );
		public void CopyTo( KeyValuePair<string, object>[] array, int arrayIndex ) => readable.CopyTo( array, arrayIndex );
		/// <summary>
		/// Removes only when both the key and the value match, through the dictionary's ICollection
		/// interface.
		/// </summary>
		public bool Remove( KeyValuePair<string, object> item ) => values != null && ((IDictionary<string, object>)values).Remove( item );
		public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => readable.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

	}
}
