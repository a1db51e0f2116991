/*
 * A row view that reads 64-bit integers or strings by column index and raises property-change
 * notifications.
 */
using System.ComponentModel;
using core.talleVia.prideDexs.windows;

namespace core.otData.sql.windows
{
    public interface ISQLRow : IObject, INotifyPropertyChanged
    {
        long GetInt64AtCol (int columnIndex);

        string GetStringAtCol (int columnIndex);
    }
}
