/*
 * Formats a start/end pair as a verse-range string by copying both into an otLocationRange, but
 * only when both are otDocumentLocation instances; otherwise returns null.
 */
using core.sybeTor.location;
using core.talleVia.exception;

namespace core.sybeTor.util {
    public static class LocationRange {
        public static string GetStringForRange(IDocumentLocation startLocation, IDocumentLocation endLocation) {
            otDocumentLocation startLoc = startLocation as otDocumentLocation;
            otDocumentLocation endLoc = endLocation as otDocumentLocation;

            if (startLoc != null && endLoc != null) {
                return new otLocationRange(startLoc, endLoc).GetFormattedVerseString();
            }
            return null;
        }
    }

}
