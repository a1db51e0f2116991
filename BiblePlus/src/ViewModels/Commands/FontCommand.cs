/*
 * Font-size commands that step the size of a text view through a fixed ladder of allowed sizes.
 * Both concrete commands send their TextViewMetrics parameter to the shared ChangeFontSize,
 * differing only in the direction of the step. The current size is snapped to the nearest ladder
 * entry, moved one place, and written back to the metrics unless the move would leave the ladder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using BiblePlus.Extensions;
using BiblePlus.Properties;
using Microsoft.Practices.Prism.Commands;
using BiblePlus.ViewModels.Preferences;

namespace BiblePlus.ViewModels.Commands
{
    public abstract class BaseFontCommand : BaseCommandExtension
    {
        protected enum SizeChange : byte
        {
            None,
            Increment,
            Decrement
        }

        /// <summary>
        /// metrics is dereferenced without a check, so it must not be null. SizeChange.None leaves
        /// the index in place, which still writes the snapped ladder value back.
        /// </summary>
        protected void ChangeFontSize(SizeChange change, TextViewMetrics metrics)
        {
            IList<int> sizeList = FontSizes.Value;

            // The size falls back in order: the view's own size, then the user setting, then 14
            // when both are null.
            var fontSize = metrics.FontSize ?? RalvoLiaUserSettings.Current.FontSize;

            int nearestIndex = sizeList.IndexOfNearest((int)(fontSize ?? 14));

            switch (change)
            {
                case SizeChange.Increment:
                    nearestIndex++;
                    break;
                case SizeChange.Decrement:
                    nearestIndex--;
                    break;
            }

            // At either end of the ladder the size is left unchanged rather than clamped or
            // wrapped. For example, stepping up from the last entry gives an index equal to Count
            // and returns early.
            if ((nearestIndex < 0) || (nearestIndex >= sizeList.Count))
            {
                return;
            }

            var newSize = sizeList[nearestIndex];

		    metrics.FontSize = newSize;
        }

        /// <summary>
        /// Built once, on first use, from FontConstants.Sizes, with each value truncated to int by
        /// the cast.
        /// </summary>
        static readonly Lazy<IList<int>> FontSizes = new Lazy<IList<int>>(() => FontConstants.Sizes.Select((d) => (int)d).ToList());


    }

    public class IncreaseFontSizeCommand : BaseFontCommand
    {
        /// <summary>
        /// A fresh DelegateCommand is created on each call, with no CanExecute, so the command is
        /// always enabled.
        /// </summary>
        protected override ICommand GetCommand()
        {
            return new DelegateCommand<TextViewMetrics>(OnExecute);
        }

        void OnExecute(TextViewMetrics type)
        {
            ChangeFontSize(SizeChange.Increment, type);
        }
    }

    public class DecreaseFontSizeCommand : BaseFontCommand
    {
        protected override ICommand GetCommand()
        {
            return new DelegateCommand<TextViewMetrics>(OnExecute);
        }

        void OnExecute(TextViewMetrics type)
        {
            ChangeFontSize(SizeChange.Decrement, type);
        }
    }
}
