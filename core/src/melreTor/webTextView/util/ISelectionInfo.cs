/*
 * Describes a text selection by its location range and whether it is a verse selection.
 */
using System.ComponentModel;
using core.sybeTor.util;
using core.talleVia.prideDexs.windows;

namespace core.melreTor.webTextView.util
{
    public interface ISelectionInfo : IObject, INotifyPropertyChanged
    {
        ILocationRange GetLocationRange();

        bool IsVerseSelection();
    }
}
