using System;

namespace Dalsanor.Common.Caching
{
	/// <summary>
	/// Simple structure for a local caching.
	/// </summary>
	public interface ICache<in TKey, TValue>
	{
		/// <summary>
		/// Try to retrieve value from local cache.
		/// </summary>
		/// <param name="key">Key to search.</param>
		/// <param name="value">Value found.</param>
		/// <returns>True if found. False if not.</returns>
		bool TryGet(TKey key, out TValue value);

		/// <summary>
		/// Try to retrieve value from local cache.
		/// </summary>
		/// <param name="key">Key to search.</param>
		/// <param name="value">Value found.</param>
		/// <param name="leftTtl">Left TTL on value found in cache.</param>
		/// <returns>True if found. False if not.</returns>
		bool TryGet(TKey key, out TValue value, out TimeSpan leftTtl);

		/// <summary>
		/// Put a key and its associated value in cache.
		/// </summary>
		/// <param name="key">Key to add in cache.</param>
		/// <param name="value">Value associated with the key.</param>
		/// <param name="ttl">Time-to-leave of that cache entry.</param>
		void Put(TKey key, TValue value, TimeSpan ttl);

		/// <summary>
		/// Remove entry from cache.
		/// </summary>
		/// <param name="key">Key to remove.</param>
		void Remove(TKey key);

		/// <summary>
		/// Empty entire cache.
		/// </summary>
		void Clear();
	}
}
