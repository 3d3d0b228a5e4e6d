/*
 * A flag set over the three tag kinds whose values combine bitwise; All equals 7.
 */
using System;

namespace TallaNix
{
	[Flags]
	public enum TagTypeSet
	{
		None = 0,
		Status = 1,
		Analog = 2,
		Accum = 4,
		All = 1 + 2 + 4
	}
}
