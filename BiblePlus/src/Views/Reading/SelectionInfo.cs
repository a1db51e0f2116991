/*
 * Holds the top and left coordinates of a selection as view-model properties. Each one is set
 * through the base class's SetProperty with its name given as a string, which must match the
 * property's name.
 */
namespace BiblePlus.Views.Reading
{
    public class SelectionInfo : BiblePlus.ViewModels.ViewModelBase
    {
        private double _selectionTop;

        public double SelectionTop
        {
            get
            {
                return this._selectionTop;
            }
            set
            {
                base.SetProperty<double>(ref this._selectionTop, value, "SelectionTop");
            }
        }

        private double _selectionLeft;

        public double SelectionLeft
        {
            get
            {
                return this._selectionLeft;
            }
            set
            {
                base.SetProperty<double>(ref this._selectionLeft, value, "SelectionLeft");
            }
        }

        public SelectionInfo()
        {
        }
    }
}
