/*
 * Lists two user kinds, Consumer and Support, as values zero and one.
 */
namespace TallaNix
{
	public enum UserType
	{
		Consumer,
		Support
	}
}
