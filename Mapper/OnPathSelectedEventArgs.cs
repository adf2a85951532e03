/*
 * Event data naming a path and whether it is now selected.
 */
using System;

namespace Mapper
{
    public class OnPathSelectedEventArgs : EventArgs
    {
        public string PathName;
        public bool Selected;
    }
}
