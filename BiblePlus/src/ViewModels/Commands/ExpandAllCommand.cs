/*
 * Two commands that expand or collapse every group on a grouped list, starting from the GroupItem
 * passed as the command parameter. Each class holds one static Prism DelegateCommand that it hands
 * out from GetCommand. Running the command climbs from the GroupItem to its enclosing Panel. It
 * then makes repeated passes over the panel's GroupItem children, flipping each Expander that is
 * not yet in the target state and pausing 100 ms after any pass that changed something. The loop
 * stops at the first pass that finds nothing left to flip.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using BiblePlus.Extensions;
using Microsoft.Practices.Prism.Commands;

namespace BiblePlus.ViewModels.Commands
{
    public class ExpandAllCommand : BaseCommandExtension
    {
        /// <summary>
        /// A single static command instance is shared by every ExpandAllCommand, so GetCommand
        /// always returns the same object.
        /// </summary>
        static readonly DelegateCommand<GroupItem> command = new DelegateCommand<GroupItem>(OnExpandAll, CanExpandAll);

        static void OnExpandAll(GroupItem obj)
        {
            var panel = obj.FindParentOfType<Panel>();
            // With no enclosing Panel there are no sibling groups to walk, so the command quietly
            // does nothing.
            if (panel == null)
            {
                return;
            }

            _expandPanelItems(panel);
        }
        
        static bool CanExpandAll(GroupItem arg)
        {
            return arg != null;
        }

        protected override ICommand GetCommand()
        {
            return command;
        }

        /// <summary>
        /// Because this is async void, OnExpandAll returns as soon as the first pass reaches its
        /// delay, and the remaining passes run later on the captured context.
        /// </summary>
        static async void _expandPanelItems(Panel panel)
        {
            bool didChange;
            do
            {
                // ToList fixes the set of expanders before any of them is changed, so setting
                // IsExpanded inside the loop cannot disturb the query being enumerated.
                var toggled =
                    panel
                        .Children
                        .OfType<GroupItem>()
                        .Select((gi) => gi.FindChildOfType<Expander>())
                        .Where((e) => e != null)
                        .Where((e) => (bool) e.GetValue(Expander.IsExpandedProperty) == false)
                        .ToList();

                // Children that appear only after earlier groups expand are picked up on the next
                // pass. For example, if pass one opens 3 expanders, pass two finds 0 and the loop
                // ends.
                didChange = toggled.Any();

                // toggled expanders
                foreach (var e in toggled)
                {
                    e.SetValue(Expander.IsExpandedProperty, true);
                }

                if (didChange)
                {
                    // wait for it to display
                    await System.Threading.Tasks.Task.Delay(100);
                }
            } while (didChange);
        }
    }

    /// <summary>
    /// Mirrors ExpandAllCommand with the opposite target state: only expanded Expanders are
    /// selected, and each is set to collapsed.
    /// </summary>
    public class CollapseAllCommand : BaseCommandExtension
    {
        static readonly DelegateCommand<GroupItem> command = new DelegateCommand<GroupItem>(OnCollapseAll, CanCollapseAll);

        static void OnCollapseAll(GroupItem obj)
        {
            var panel = obj.FindParentOfType<Panel>();
            if (panel == null)
            {
                return;
            }

            _collapsePanelItems(panel);
        }
        
        static bool CanCollapseAll(GroupItem arg)
        {
            return arg != null;
        }

        protected override ICommand GetCommand()
        {
            return command;
        }

        static async void _collapsePanelItems(Panel panel)
        {
            bool didChange;
            do
            {
                var toggled =
                    panel
                        .Children
                        .OfType<GroupItem>()
                        .Select((gi) => gi.FindChildOfType<Expander>())
                        .Where((e) => e != null)
                        .Where((e) => (bool) e.GetValue(Expander.IsExpandedProperty))
                        .ToList();

                // The loop ends on the first pass that finds no expanded Expander, which can be
                // the very first pass if everything is already collapsed.
                didChange = toggled.Any();

                // toggled expanders
                foreach (var e in toggled)
                {
                    e.SetValue(Expander.IsExpandedProperty, false);
                }

                if (didChange)
                {
                    // wait for it to display
                    await System.Threading.Tasks.Task.Delay(100);
                }
            } while (didChange);
        }
    }
}
