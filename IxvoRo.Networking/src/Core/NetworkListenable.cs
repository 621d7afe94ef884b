/*
 * Listenable value that also stores who may read it and who may write it; by default everyone may
 * read and the server writes.
 */
using IxvoRo.UnityExtensions;
using UnityEngine;

namespace IxvoRo.Networking.Core
{
	public class NetworkListenable<T> : Listenable<T> 
	{
		public ReadAccess AccessRead { get; private set; }
		public WriteAccess AccessWrite { get; private set; }

		public NetworkListenable(T defaultValue = default, ReadAccess accessRead = ReadAccess.Everyone,
								 WriteAccess accessWrite = WriteAccess.Server) : base(defaultValue)
		{
			AccessRead = accessRead;
			AccessWrite = accessWrite;
		}

		public bool CanRead => false;
		public bool CanWrite => false;
	}
}
