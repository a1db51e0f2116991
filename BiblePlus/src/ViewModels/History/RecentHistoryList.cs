/*
 * Keeps an observable list of recent history events, resolved once through IoC on first access to
 * Instance. It reloads whenever a "HistoryEventsChanged" notification arrives. It also offers a
 * static clear command that acts on that shared instance.
 */
using System;
using System.Windows.Input;
using core;
using BiblePlus.Utils;
using core.sybeTor.history;
using core.talleVia.application;
using BiblePlus.Views.Windows;
using Microsoft.Practices.Prism.Commands;

namespace BiblePlus.ViewModels.History
{
    public sealed class RecentHistoryList : otObservableCollection<IHistoryEvent>, INotificationListener
    {
        /// <summary>
        /// Lazy defers resolution until Instance is first read, so the IoC container builds it with
        /// its dependencies.
        /// </summary>
        private static readonly Lazy<RecentHistoryList> LazyHistory = new Lazy<RecentHistoryList>(IoC.Get<RecentHistoryList>);

        public static RecentHistoryList Instance => LazyHistory.Value;

        private readonly IHistoryManager _historyManager;

        /// <summary>
        /// Lists the main window's (id 1, the window ClearAllAsync clears) history events of its 30
        /// most recent days that have any, and reloads when the history changes.
        /// </summary>
        public RecentHistoryList([JetBrains.Annotations.NotNull] IHistoryManager historyManager, [JetBrains.Annotations.NotNull] INotificationCenter notificationCenter)
            : base(() => historyManager.GetRecentHistoryEventsAsync(1, 30), true)
        {
            if (historyManager == null) throw new ArgumentNullException(nameof(historyManager));
            if (notificationCenter == null) throw new ArgumentNullException(nameof(notificationCenter));
            _historyManager = historyManager;
            // The name registered here must match the literal that HandleNotification compares
            // against, or reloads stop.
            notificationCenter.Register(this, "HistoryEventsChanged");
        }

        public void HandleNotification(object sender, string notificationName, object data)
        {
            if (string.Equals("HistoryEventsChanged", notificationName))
            {
                ReloadItems(0);
            }
        }

        /// <summary>
        /// Built from Instance, so the first read of ClearHistoryCommand also creates the shared
        /// list. CanExecute reads Count, so the command is disabled while the list is empty.
        /// </summary>
        private static readonly Lazy<DelegateCommand> LazyClearCommand = new Lazy<DelegateCommand>(() => 
            new DelegateCommand(Instance.OnClearHistory, Instance.CanClearHistory));

        public static ICommand ClearHistoryCommand => LazyClearCommand.Value;

        /// <summary>
        /// Async void because it is a command handler. A declined confirmation returns before
        /// anything is cleared.
        /// </summary>
        private async void OnClearHistory()
        {
            if (!IoC.Get<IMessage>().Show("Are you sure you wish to clear your history?", "",System.Windows.MessageBoxButton.YesNo))
            {
                return;
            }

            // Clears the same window id 1 that the loader reads, then reloads so that the list
            // empties right away.
            await _historyManager.ClearAllAsync(1);
            await ReloadItems(0);
        }

        private bool CanClearHistory()
        {
            return Count > 0;
        }
    }
}
