/*
 * Event data for a drop: the operation, the source and target IDragDropSource, and the dropped
 * items as an object array.
 */
using System;

namespace SolmeRex
{
    public class DroppedEventArgs  : EventArgs
    {
        public DropOperation Operation { get; set; }
        public IDragDropSource Source { get; set; }
        public IDragDropSource Target { get; set; }
        public object[] DroppedItems { get; set; }
    }
}
