/*
 * Keeps an open Popup over its PlacementTarget when the target moves on screen. While the popup is
 * open, the behavior listens to the target's LayoutUpdated and compares the target's top-left
 * screen point with the point last recorded. On a move, it nudges HorizontalOffset out and back so
 * the popup recomputes its placement. Opening records the start point and subscribes; closing
 * unsubscribes and clears the point.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;

namespace BiblePlus.Views.Behaviors
{
    public class FollowPlacementTargetBehavior : Behavior<Popup>
    {
        /// <summary>
        /// Holds the target's screen position at the last reposition. It is null while the popup is
        /// closed, which makes stray layout callbacks return early.
        /// </summary>
        private Point? _startingLocation;

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.Opened += OnPopupOpened;
            AssociatedObject.Closed += OnPopupClosed;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Opened -= OnPopupOpened;
            AssociatedObject.Closed -= OnPopupClosed;
            base.OnDetaching();
        }

        private void OnPopupOpened(object sender, EventArgs eventArgs)
        {
            var target = AssociatedObject.PlacementTarget;
            if (target == null)
                return;

            _startingLocation = target.PointToScreen(new Point(0, 0));
            target.LayoutUpdated += OnPlacementTargetLayoutUpdated;
        }

        private void OnPopupClosed(object sender, EventArgs eventArgs)
        {
            var target = AssociatedObject.PlacementTarget;
            if (target == null)
                return;

            target.LayoutUpdated -= OnPlacementTargetLayoutUpdated;
            _startingLocation = null;
        }

        private void OnPlacementTargetLayoutUpdated(object sender, EventArgs eventArgs)
        {
            var currentLocation = _startingLocation;
            var target = AssociatedObject.PlacementTarget;

            if (!currentLocation.HasValue || target == null)
                return;

            // For example, a start of (100, 200) and a current point of (100.4, 203) give a
            // difference of (0.4, 3); Y truncates to 3, so the popup repositions. A shift of (0.4,
            // 0.7) truncates to (0, 0) and is ignored.
            var location = target.PointToScreen(new Point(0, 0)) - currentLocation.Value;

            // Only when 'shaking' the popup
            if ((int)location.Y != 0 || (int)location.X != 0)
            {
                // The start point is reset to the new position, so the next comparison measures
                // only further movement.
                _startingLocation = target.PointToScreen(new Point(0, 0));

                // Adding and then removing 0.1 leaves the offset unchanged, but each set is a
                // change to the property, which prompts the popup to recompute its position.
                AssociatedObject.HorizontalOffset += 0.1;
                AssociatedObject.HorizontalOffset -= 0.1;
            }
        }
    }
}
