/*
 * A time span given by its From and To instants.
 */
using System;

namespace MilaLio.Utils
{
	public interface IInterval
	{
		DateTime From { get; }
		DateTime To { get; }
	}
}
