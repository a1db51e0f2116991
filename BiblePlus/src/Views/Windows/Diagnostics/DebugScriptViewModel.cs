/*
 * View model that runs a debug script on a background task and publishes its output through
 * Results, with IsRunning marking the run in progress.
 */
namespace BiblePlus.Views.Windows.Diagnostics
{
    using System.Threading.Tasks;
    using ViewModels;

    public class DebugScriptViewModel : ViewModelBase
    {
        private bool _isRunning;
        private string _results;

        public bool IsRunning
        {
            get => this._isRunning;
            set => this.SetProperty(ref this._isRunning, value);
        }

        public string Results
        {
            get => this._results;
            set => this.SetProperty(ref this._results, value);
        }

        public void RunScript(string script)
        {
            this.IsRunning = true;
            // The continuation runs on the caller's synchronization context, so RunScript needs a
            // thread that has one, such as the UI thread; a faulted or cancelled run clears
            // IsRunning but leaves Results unchanged.
            Task.Factory.StartNew(() =>
            {
                var scriptRunner = new Utils.DebugScriptRunner();
                return scriptRunner.RunScript(script);
            }).ContinueWith(task =>
            {
                this.IsRunning = false;

                if (!task.IsCanceled && !task.IsFaulted)
                {
                    this.Results = task.Result;
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
