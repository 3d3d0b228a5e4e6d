/*
 * Declares a contract for anything exposing a Windows Forms control as its view.
 */
using System.Windows.Forms;

namespace TallaNix
{
	public interface IContentController
	{
		Control View { get; }
	}
}
