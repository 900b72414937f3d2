using System;

namespace zalraRen.Core
{
	/// <summary>
	/// A visit to a place, from the server's region database or made on this device.
	/// </summary>
	public interface ICheckIn
	{
		Guid Guid { get; }
		DateTime Visited { get; }
		string Comment { get; }
		IBlog Blog { get; }
	}
}
