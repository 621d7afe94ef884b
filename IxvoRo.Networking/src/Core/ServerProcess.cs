/*
 * Marker attribute with no members and no usage restrictions.
 */
using System;

namespace IxvoRo.Networking.Core
{
	public class ServerProcess : Attribute
	{
	}
}
