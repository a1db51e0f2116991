/*
 * One diagnostic check: holds a delegate and a description and exposes the delegate's latest
 * TestResult as bindable Status, ErrorMessage and DetailedError.
 */
namespace BiblePlus.Views.Windows.Diagnostics
{
    using System;
    using ViewModels;

    public class Test : ViewModelBase
    {
        private readonly Func<TestResult> _action;
        /// <summary>
        /// A fresh TestResult carries the default TestStatus and null messages, the state before
        /// any run and after Reset.
        /// </summary>
        private TestResult _result = new TestResult();

        public Test(Func<TestResult> action, string description)
        {
            this._action = action;
            this.Description = description;
        }

        public string Description { get; }

        public TestStatus Status => this._result.Status;

        public string ErrorMessage => this._result.ErrorMessage;

        public string DetailedError => this._result.DetailedError;

        public void RunTest()
        {
            try
            {
                this._result = this._action.Invoke();
            }
            catch (Exception e)
            {
                // An exception from the check becomes a Failure with an empty message, so
                // ErrorMessage starts with a newline followed by the exception text.
                this._result = TestResult.Failure("", e);
            }

            this.OnPropertyChanged(() => this.Status);
            this.OnPropertyChanged(() => this.ErrorMessage);
        }

        public void Reset()
        {
            this._result = new TestResult();
            this.OnPropertyChanged(() => this.Status);
            this.OnPropertyChanged(() => this.ErrorMessage);
        }
    }
}
