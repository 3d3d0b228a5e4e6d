/*
 * Says whether a server is local or remote, with explicit values.
 */
namespace TallaNix
{
    public enum ServerType
    {
        Local = 0,
        Remote = 1,
    }
}
