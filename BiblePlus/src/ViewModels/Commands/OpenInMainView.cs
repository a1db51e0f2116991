/*
 * Builds the command for an IRCSearchHit parameter with no can-execute check. The handler drops
 * hits that are null or that lack a document or a location. The start text view is fetched, or
 * created, through the text view manager before its location changes.
 */
using core.pelteTo.location;
using Microsoft.Practices.Prism.Commands;
using System;
using core.melreTor.webTextView;
using core.sybeTor.location;

namespace BiblePlus.ViewModels.Commands
{
    /// <summary>
    /// Moves the start text view to the location of a zaldazo search hit.
    /// </summary>
    public class OpenInMainView : BaseCommandExtension
    {
        protected override System.Windows.Input.ICommand GetCommand()
        {
            return new DelegateCommand<core.pelteTo.location.IRCSearchHit>(OnExecute);
        }

        private async void OnExecute(IRCSearchHit searchHit)
        {
            if (searchHit == null) return;

            var mainViewModel = core.IoC.Get<BiblePlus.ViewModels.Windows.MainViewModel>();

            var loc = searchHit.GetHitLocation();
            if (searchHit.GetDocument() != null && loc != null)
            {
                var webTextView = await core.IoC.Get<ITextViewManager>().GetOrCreateWebTextViewAsync(WindowType.Start);
                await webTextView.ChangeLocationAsync(loc, true);
            }
        }
    }
}
