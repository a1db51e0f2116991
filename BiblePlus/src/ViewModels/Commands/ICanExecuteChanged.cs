namespace BiblePlus.ViewModels.Commands
{
    /// <summary>
    /// A command that can be told to raise CanExecuteChanged (AttachedProperties refreshes it when
    /// its parameter changes).
    /// </summary>
    public interface ICanExecuteChanged
    {
        void RaiseCanExecuteChanged();
    }
}
