/*
 * Declares a flags set of tag types that can be combined, and a callback that receives a selected
 * Tag.
 */
using System;
using System.Windows.Forms;


using TallaNix.Data;

namespace TallaNix
{
    [Flags]
    public enum TagTypeSet
    {
        None = 0,
        Status = 1, 
        Analog = 2, 
        Accum  = 4,
        All = Status | Analog | Accum
    }

    public delegate void TagSelectedCallback(Tag tag);
}
