/*
 * Dictionary wrapper whose Registry refuses to replace an existing key unless overrideRecord is
 * passed and overrideProtection was off at construction; UnRegistry reports whether a key was
 * removed.
 */
using System.Collections.Generic;

namespace IxvoRo.Networking
{
	public class PoolDictionary<TID, TComponent>
	{
		public delegate (TID id, TComponent component) PoolRecord();
		
		Dictionary<TID, TComponent> pool;
		readonly bool overrideProtection;

		public PoolDictionary(bool overrideProtection = false)
		{
			Init();
			this.overrideProtection = overrideProtection;
		}

		public void Init() => pool = new Dictionary<TID, TComponent>();

		public bool Registry(TID key, TComponent component,
							 bool overrideRecord = false)
		{
			if (pool == null)
			{
				Init();
			}

			if (pool == null)
			{
				return false;
			}
			
			// Example: with protection off, Registry(k, b) on an existing k returns false, while
			// Registry(k, b, true) removes the old entry and adds b.
			if (pool.TryGetValue(key, out _))
			{
				if (overrideProtection)
				{
					return false;
				}
				
				if (!overrideRecord)
				{
					return false;
				}

				pool.Remove(key);
			}

			pool.Add(key, component);
			return true;
		}
		public bool UnRegistry(TID key)
		{
			if (pool == null)
			{
				return false;
			}
			
			if (!pool.TryGetValue(key, out _))
			{
				return false;
			}

			return pool.Remove(key);
		}
	}
}
