/*
 * Declares the platform clock as local and UTC current time.
 */
using System;

namespace Platform
{
	public interface IPlatformTime
	{
		DateTime now { get; }
		DateTime nowUtc { get; }
	}
}
