namespace core.sybeTor.bibleInfo {
    /// <summary>
    /// Static facade; all lookups go to solteVel.
    /// </summary>
    public static class BibleInfo {
        public static int StartOfCanonicalSectionContainingBookNum(int bookNum) {
            // Result and bad-input handling come entirely from solteVel.
            return solteVel.StartOfCanonicalSectionContainingBookNum(bookNum);
        }
    }
}
