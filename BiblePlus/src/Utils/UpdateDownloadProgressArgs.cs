/*
 * Carries a download percentage as event arguments, fixed at construction and exposed read-only.
 */
using System;
using JetBrains.Annotations;

namespace BiblePlus.Utils
{
    public class UpdateDownloadProgressArgs : EventArgs
    {
        [NotNull] private readonly int _percentage;

        public UpdateDownloadProgressArgs(int percentage)
        {
            _percentage = percentage;
        }

        public int Percentage { get { return _percentage; } }
    }
}
