/*
 * Defines an attached ActiveItemCommand property holding an ICommand, with the usual static Get
 * and Set accessors. Any dependency object can carry it, and it reads as null where it was never
 * set.
 */
using System.Windows;
using System.Windows.Input;

namespace BiblePlus.Views.Study
{
    public static class StudyToolsTabControlProperties
    {
        public static void SetActiveItemCommand(DependencyObject element, ICommand value)
        {
            element.SetValue(ActiveItemCommandProperty, value);
        }

        public static ICommand GetActiveItemCommand(DependencyObject element)
        {
            return (ICommand) element.GetValue(ActiveItemCommandProperty);
        }

        public static readonly DependencyProperty ActiveItemCommandProperty =
            DependencyProperty.RegisterAttached( "ActiveItemCommand", typeof(ICommand), typeof(StudyToolsTabControlProperties), new PropertyMetadata(null) );
    }
}
