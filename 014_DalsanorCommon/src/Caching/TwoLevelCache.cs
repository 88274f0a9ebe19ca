using System;

namespace Dalsanor.Common.Caching
{
	/// <summary>
	/// Two-level cache of objects. Local copy used in case inability to
	/// reach remote, very slow or costly copy.
	/// </summary>
	/// <typeparam name="TKey">Key type.</typeparam>
	/// <typeparam name="TValue">Value type.</typeparam>
	public class TwoLevelCache<TKey, TValue> : ICache<TKey, TValue>
	{
		#region Properties

		/// <summary>
		/// Cache to read first.
		/// </summary>
		public ICache<TKey, TValue> LevelOneCache { get; private set; }

		/// <summary>
		/// Cache to read second in case of a cache miss. 
		/// </summary>
		public ICache<TKey, TValue> LevelTwoCache { get; private set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="levelOneCache"><see cref="LevelOneCache"/>Cache to read first.</param>
		/// <param name="levelTwoCache"><see cref="LevelTwoCache"/>Cache to read second in case of a cache miss.</param>
		public TwoLevelCache(ICache<TKey, TValue> levelOneCache, ICache<TKey, TValue> levelTwoCache)
		{
			Arg.IsNotNull(levelOneCache, "levelOneCache");
			Arg.IsNotNull(levelTwoCache, "levelTwoCache");

			LevelOneCache = levelOneCache;
			LevelTwoCache = levelTwoCache;
		}

		#endregion

		#region ICache Implementation

		public bool TryGet(TKey key, out TValue value)
		{
				TimeSpan leftTtl;
				return TryGet(key, out value, out leftTtl);
		}

		public bool TryGet(TKey key, out TValue value, out TimeSpan leftTtl)
		{
			// Level one is consulted first; on a miss, a level two hit is copied into level one
			// with its remaining TTL, so both expire at the same moment.
			var valueFound = LevelOneCache.TryGet(key, out value, out leftTtl);
			if (!valueFound)
			{
				valueFound = LevelTwoCache.TryGet(key, out value, out leftTtl);
				if (valueFound)
				{
					LevelOneCache.Put(key, value, leftTtl);
				}
			}
			return valueFound;
		}

		public void Put(TKey key, TValue value, TimeSpan ttl)
		{
			// Writes go to both levels, level one first; if level two throws, level one already
			// holds the value.
			LevelOneCache.Put(key, value, ttl);
			LevelTwoCache.Put(key, value, ttl);
		}

		public void Remove(TKey key)
		{
			// Both levels are cleared in the same order as Put, so a failure in level two leaves
			// level one already changed.
			LevelOneCache.Remove(key);
			LevelTwoCache.Remove(key);
		}

		public void Clear()
		{
			LevelOneCache.Clear();
			LevelTwoCache.Clear();
		}

		#endregion
	}
}
