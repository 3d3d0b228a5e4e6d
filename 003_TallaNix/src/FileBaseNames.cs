/*
 * Exposes one constant string, the base file name stored as Folders.
 */
namespace TallaNix
{
	public static class FileBaseNames
	{
		public const string Folders = "conf_folders";
	}
}
