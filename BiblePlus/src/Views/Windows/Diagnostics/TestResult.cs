/*
 * Result of one diagnostic check, built through three factories for success, failure and a check
 * that could not run.
 */
namespace BiblePlus.Views.Windows.Diagnostics
{
    using System;

    public class TestResult
    {
        public TestStatus Status;
        public string ErrorMessage;
        public string DetailedError;

        public static TestResult Success()
        {
            return new TestResult { Status = TestStatus.Success };
        }

        /// <summary>
        /// Example: a message plus an exception with one inner exception gives an ErrorMessage of
        /// the message, a newline and the outer exception's message. DetailedError gets two blocks
        /// of type name, message and stack trace, outer first; it starts null, which += treats as
        /// empty.
        /// </summary>
        public static TestResult Failure(string errorMessage, Exception exception = null)
        {
            var result = new TestResult
            {
                Status = TestStatus.Failure,
                ErrorMessage = errorMessage
            };

            if (exception != null)
            {
                result.ErrorMessage += Environment.NewLine + exception.Message;

                for (var e = exception; e != null; e = e.InnerException)
                {
                    result.DetailedError += $"{e.GetType().Name}: {e.Message}{Environment.NewLine}{e.StackTrace}{Environment.NewLine}";
                }
            }

            return result;
        }

        public static TestResult CantTest(string message)
        {
            return new TestResult
            {
                Status = TestStatus.CantTest,
                ErrorMessage = message
            };
        }
    }
}
