using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Dalsanor.Common.Caching
{
	/// <summary>
	/// Thread-safe cache holding at most maxSize entries, each with an absolute UTC expiry from the
	/// injected clock.
	/// </summary>
	public class InMemoryCache<TKey, TValue> : ICache<TKey, TValue>
	{
		#region Member Variables

		private readonly uint _maxSize;
		private readonly ISystemClock _clock;

		private sealed class CacheItem
		{
			public readonly TValue Value;
			public readonly DateTime Expires;

			public CacheItem(TValue value, DateTime expires)
			{
				Value = value;
				Expires = expires;
			}
		}

		private Dictionary<TKey, CacheItem> _cache;
		private DateTime _nextExpiration;
		private TKey _nextExpirationKey;
		private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();

		#endregion

		/// <summary>
		/// Intstantiates a cache as backed by an in-memory dictionary.
		/// </summary>
		/// <param name="maxSize">The maximum number of entries before the cache will start to pop oldest entries off the stack.</param>
		/// <param name="keyComparer">Key comparer to use when checking for cache entries.</param>
		/// <param name="clock">(Unit Testing) Clock to use when comparing cache expirations. Defaults to SystemClock.Current</param>
		public InMemoryCache(uint maxSize, IEqualityComparer<TKey> keyComparer = null, ISystemClock clock = null)
		{
			// Zero would make the rebuild keep maxSize - 1 entries, which underflows the uint and
			// wraps.
			Arg.Satisfies(maxSize != 0, "maxSize", "Maximum number of elements in the cache cannot be zero.");

			_maxSize = maxSize;
			_clock = clock ?? SystemClock.Current;
			_cache = new Dictionary<TKey, CacheItem>(keyComparer ?? EqualityComparer<TKey>.Default);
			_nextExpiration = DateTime.MaxValue;
			_nextExpirationKey = default(TKey);
		}

		public bool TryGet(TKey key, out TValue value)
		{
			TimeSpan leftTtl;
			return TryGet(key, out value, out leftTtl);
		}

		public bool TryGet(TKey key, out TValue value, out TimeSpan leftTtl)
		{
			_lock.EnterReadLock();
			try
			{
				CacheItem item;
				// Expired entries stay stored until a Put purges them, so lookups, counts and
				// snapshots filter on expiry themselves.
				if ((_cache.TryGetValue(key, out item)) && (_clock.UtcNow < item.Expires))
				{
					value = item.Value;
					leftTtl = item.Expires - _clock.UtcNow;
					return true;
				}
			}
			finally
			{
				_lock.ExitReadLock();
			}
			value = default(TValue);
			leftTtl = TimeSpan.Zero;
			return false;
		}

		public void Put(TKey key, TValue value, TimeSpan ttl)
		{
			Arg.IsNotNull(key, "key");

			using (_lock.GetWriteLock())
			{
				// Time to remove something new in cache
				PurgeExpiredAndEnsureSpace();
								
				// Overwriting an existing key replaces its expiry; the tracked earliest expiry
				// only moves earlier here, never later.
				var oldItemExpirationDate = _clock.UtcNow.Add(ttl);
				_cache[key] = new CacheItem(value, oldItemExpirationDate);
				// Reevaluate next to expire item
				if (oldItemExpirationDate < _nextExpiration)
				{
					_nextExpiration = oldItemExpirationDate;
					_nextExpirationKey = key;
				}
			}
		}

		public void Remove(TKey key)
		{
			Arg.IsNotNull(key, "key");

			using (_lock.GetWriteLock())
			{
				_cache.Remove(key);
				// Only the key is forgotten, so a later full cache rebuilds rather than evicting
				// an absent key.
				if (_cache.Comparer.Equals(key, _nextExpirationKey))
				{
					_nextExpirationKey = default(TKey);
				}
			}
		}

		public void Clear()
		{
			using (_lock.GetWriteLock())
			{
				_cache.Clear();
				_nextExpiration = DateTime.MaxValue;
				_nextExpirationKey = default(TKey);
			}
		}

		public int GetCount()
		{
			using (_lock.GetReadLock())
			{
				var now = _clock.UtcNow;
				return _cache.Count(pair => (now < pair.Value.Expires));
			}
		}

		public IDictionary<TKey, TValue> GetSnapshot()
		{
			using (_lock.GetReadLock())
			{
				var now = _clock.UtcNow;
				return _cache
					.Where((p) => (now < p.Value.Expires))
					.ToDictionary((p) => p.Key, (p) => p.Value.Value, _cache.Comparer);
			}
		}

		private void PurgeExpiredAndEnsureSpace()
		{
			// Quick check to see if we have anything to remove.
			var now = _clock.UtcNow;
			// While nothing has expired yet and the cache is under maxSize, the full rebuild is
			// skipped.
			if (now < _nextExpiration)
			{
				// List is not full, do nothing.
				if (_cache.Count < _maxSize)
				{
					return;
				}

				// List is full but at least we know who we are gonna ditch out.
				if (!_cache.Comparer.Equals(_nextExpirationKey, default(TKey)))
				{
					// Remove single earliest possible value
					_cache.Remove(_nextExpirationKey);
					// The next expiry time is left as is; with the key cleared, the next full Put
					// falls through to the rebuild.
					_nextExpirationKey = default(TKey);
					return;
				}
			}

			// Rebuilds the dictionary from live entries only, keeping at most maxSize - 1 so the
			// caller's insert fits; with maxSize 3, at most 2 survive. Which entries Take keeps
			// follows dictionary enumeration order, not expiry.
			DateTime minExp = DateTime.MaxValue;
			TKey minExpKey = default(TKey);

			// Cleanup all obsolete keys and find the one that will be ditched off
			_cache = _cache
				.Where((p) => (now < p.Value.Expires))
				// Remember we're going to push something new in just after we cleanup,
				// so don't calculate on the whole list but rather current capacity minus one.
				.Take((int) _maxSize - 1)
				.Select((p) =>
				{
					// The Select runs during ToDictionary, so minExp and minExpKey are final only
					// after the new dictionary is built.
					if (p.Value.Expires < minExp)
					{
						minExp = p.Value.Expires;
						minExpKey = p.Key;
					}
					return p;
				})
				.ToDictionary((p) => p.Key, (p) => p.Value, _cache.Comparer);

			_nextExpiration = minExp;
			_nextExpirationKey = minExpKey;
		}
	}
}
