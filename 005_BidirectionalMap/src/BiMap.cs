/*
 * Keeps a one-to-one mapping between two key types by holding a forward dictionary and a reverse
 * dictionary that always mirror each other. Add and Remove update both dictionaries together.
 * Forward and Reverse hand out read-only Indexer views, so callers can look up in either
 * direction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BidirectionalMap
{
	public class BiMap<TForwardKey, TReverseKey> : IEnumerable<KeyValuePair<TForwardKey, TReverseKey>>
	{
		// data source
		Dictionary<TForwardKey, TReverseKey> ForwardLookup { get; set; } = new Dictionary<TForwardKey, TReverseKey>();
		Dictionary<TReverseKey, TForwardKey> ReverseLookup { get; set; } = new Dictionary<TReverseKey, TForwardKey>();

		// accessors
		public Indexer<TForwardKey, TReverseKey> Forward => new Indexer<TForwardKey, TReverseKey>(ForwardLookup, ReverseLookup);
		/// <summary>
		/// Each access builds a new Indexer over the live dictionaries, so a view obtained earlier
		/// still reflects later Add and Remove calls.
		/// </summary>
		public Indexer<TReverseKey, TForwardKey> Reverse => new Indexer<TReverseKey, TForwardKey>(ReverseLookup, ForwardLookup);

		// mutation methods
		public void Add(TForwardKey t1, TReverseKey t2)
		{
			// Stale pairs are dropped first to keep the mapping one-to-one. For example, with
			// (1,"a") and (2,"b"), Add(1,"b") removes "a" from the reverse map and 2 from the
			// forward map, leaving only (1,"b").
			if (ForwardLookup.ContainsKey(t1))
				ReverseLookup.Remove(ForwardLookup[t1]);
			if (ReverseLookup.ContainsKey(t2))
				ForwardLookup.Remove(ReverseLookup[t2]);
			ForwardLookup[t1] = t2;
			ReverseLookup[t2] = t1;
		}

		public bool Remove(TForwardKey forwardKey)
		{
			var removed = ForwardLookup.Remove(forwardKey);
			if (removed)
			{
				// Finds the reverse entry by a linear scan over values rather than by key lookup.
				var key = ReverseLookup.First(keyval => keyval.Value.Equals(forwardKey));
				ReverseLookup.Remove(key.Key);
			}
			return removed;
		}

		// properties
		public int Count()
		{
			// Both dictionaries always hold the same number of pairs, so counting either gives the
			// map's size.
			return ReverseLookup.Count();
		}

		// interface
		IEnumerator<KeyValuePair<TForwardKey, TReverseKey>> IEnumerable<KeyValuePair<TForwardKey, TReverseKey>>.GetEnumerator() => ForwardLookup.GetEnumerator();
		public IEnumerator GetEnumerator() => ForwardLookup.GetEnumerator();


		// helper class for indexing
		public class Indexer<Key, Value> : IEnumerable<KeyValuePair<Key, Value>>
		{
			IDictionary<Key, Value> LookupBank { get; set; }
			IDictionary<Value, Key> ReverseLookup { get; set; }

			/// <summary>
			/// A missing key throws KeyNotFoundException, as Dictionary does; check ContainsKey
			/// first.
			/// </summary>
			public Value this[Key index] => LookupBank[index];
			public static implicit operator Dictionary<Key, Value>(Indexer<Key, Value> indexer) => new Dictionary<Key, Value>(indexer.LookupBank);

			public bool ContainsKey(Key key)
			{
				return LookupBank.ContainsKey(key);
			}

			public IEnumerable<Key> Keys => LookupBank.Keys;
			public IEnumerable<Value> Values => LookupBank.Values;

			/// <summary>
			/// Returns a copy, so changing it leaves the map untouched.
			/// </summary>
			public Dictionary<Key, Value> ToDictionary() => new Dictionary<Key, Value>(LookupBank);


			internal Indexer(IDictionary<Key, Value> lookupBank, IDictionary<Value, Key> reverseLookup)
			{
				LookupBank = lookupBank;
				ReverseLookup = reverseLookup;
			}

			public IEnumerator<KeyValuePair<Key, Value>> GetEnumerator()
			{
				return LookupBank.GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return LookupBank.GetEnumerator();
			}
		}
	}
}
