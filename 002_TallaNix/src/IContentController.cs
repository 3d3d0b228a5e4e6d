/*
 * Contract for controllers that expose a WinForms control as their content.
 */
using System.Windows.Forms;

namespace TallaNix
{
    public interface IContentController
    {
        Control View { get; }
    }
}
