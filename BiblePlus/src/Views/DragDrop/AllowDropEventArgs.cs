/*
 * Carries the dragged object and a writable AllowDrop flag that starts as true, so a handler must
 * set it to false to refuse the drop. GetPosition reads the pointer position from the wrapped
 * DragEventArgs.
 */
using System;
using System.Windows;

namespace BiblePlus.Views.DragDrop
{
    public sealed class AllowDropEventArgs : EventArgs
    {
        public object DraggedData { get; }

        public bool AllowDrop { get; set; }

        public Point GetPosition(IInputElement relativeTo)
        {
            return this._args.GetPosition(relativeTo);
        }

        internal AllowDropEventArgs(object draggedData, DragEventArgs args)
        {
            this.AllowDrop = true;
            this.DraggedData = draggedData;
            this._args = args;
        }

        private readonly DragEventArgs _args;
    }
}
