/*
 * A highlighter is a brush that is also stored managed data, and it lists its associated highlight
 * annotations.
 */
using System.Collections.Generic;
using System.ComponentModel;
using core.otData.managedData;
using core.talleVia.prideDexs.windows;

namespace core.sybeTor.annotations {
    public interface IAnnotationHighlighter : IBrush, IManagedData, IObject, INotifyPropertyChanged
    {
         IList<IAnnotation> GetAssociatedHighlights();
    }
}
