/*
 * Code-behind for a user control whose constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace BiblePlus.Views.Controls
{
    /// <summary>
    /// Interaction logic for NotesMigrationStatusControl.xaml
    /// </summary>
    public partial class NotesMigrationStatusControl : UserControl
    {
        public NotesMigrationStatusControl()
        {
            InitializeComponent();
        }
    }
}
