/*
 * Declares a single parameterless callback, OnDisposing, for implementers to provide.
 */
namespace TallaNix
{
	public interface IOnDisposing
	{
		void OnDisposing ();
	}
}
