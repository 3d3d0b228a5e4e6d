/*
 * Contract for a root view that raises Load and is told when loading finishes.
 */
using System;

namespace TallaNix
{
    public interface IRootView
    {
        event EventHandler Load;
        void OnRootLoaded();
    }
}
