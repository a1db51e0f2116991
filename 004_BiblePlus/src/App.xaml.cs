using System.Windows;

namespace BiblePlus
{
    public enum AppTheme
    {
        Light,
        Dark,
    }

    public partial class App : Application
    {
        public AppTheme Theme { get; set; }
    }
}
