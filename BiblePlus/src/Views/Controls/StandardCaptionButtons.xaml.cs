/*
 * Code-behind for the caption buttons user control; the constructor only loads its XAML-defined
 * content.
 */
using System.Windows.Controls;

namespace BiblePlus.Views.Controls
{
    /// <summary>
    /// Interaction logic for StandardCaptionButtons.xaml
    /// </summary>
    public partial class StandardCaptionButtons : UserControl
    {
        public StandardCaptionButtons()
        {
            InitializeComponent();
        }
    }
}
