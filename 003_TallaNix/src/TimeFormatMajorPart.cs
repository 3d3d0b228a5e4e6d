/*
 * Lists time units from Year down to Hour as sequential values.
 */
namespace TallaNix
{
	public enum TimeFormatMajorPart
	{
		Year,
		Month,
		Day,
		Hour
	}
}
