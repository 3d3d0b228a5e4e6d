/*
 * Declares a Load event and an OnRootLoaded callback for a root view.
 */
using System;

namespace TallaNix
{
	public interface IRootView
	{
		event EventHandler Load;

		void OnRootLoaded ();
	}
}
