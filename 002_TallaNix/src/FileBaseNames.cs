/*
 * Holds base file name constants; Folders names the folders configuration file.
 */
namespace TallaNix
{
    public static class FileBaseNames
    {
        public const string Folders = "conf_folders";
    }
}
