using System.ComponentModel;
using core.talleVia.prideDexs.windows;

namespace core.talleVia.font
{
    /// <summary>
    /// Represents a font configured with a specific typeface and size.
    /// </summary>
    public interface IFont : IObject, INotifyPropertyChanged
    {
        string GetFace ();

        /// <returns>
        /// Font size in points.
        /// </returns>
        int GetSize ();

        void SetFace (string face);

        /// <param name="size">
        /// Font size in points.
        /// </param>
        void SetSize (long size);
    }
}
