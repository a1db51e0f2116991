namespace core.sybeTor.bibleInfo {
    /// <summary>
    /// Static facade; all lookups go to otBibleInfo.
    /// </summary>
    public static class BibleInfo {
        public static int StartOfCanonicalSectionContainingBookNum(int bookNum) {
            // Result and bad-input handling come entirely from otBibleInfo.
            return otBibleInfo.StartOfCanonicalSectionContainingBookNum(bookNum);
        }
    }
}
