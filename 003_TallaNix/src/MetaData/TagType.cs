/*
 * Lists tag kinds as sequential values, with None first at zero.
 */
namespace TallaNix.MetaData
{
	public enum TagType
	{
		None,
		Status,
		Analog,
		Accum
	}
}
