/*
 * Pairs a library category with one of its books. The same book listed under two categories yields
 * two distinct items, while two items with equal category and equal book compare and hash as
 * equal.
 */
using core.sybeTor.library;
using JetBrains.Annotations;

namespace BiblePlus.ViewModels.Library
{
    public class LibraryItem
    {
        public ILibraryCategory Category { get; }
        public IDocument Book { get; }

        public LibraryItem([NotNull] ILibraryCategory category, [NotNull] IDocument book)
        {
            if (category == null) { throw new System.ArgumentNullException(nameof(category)); }
            if (book == null) { throw new System.ArgumentNullException(nameof(book)); }

            Category = category;
            Book = book;
        }

        public override int GetHashCode()
        {
            // XOR of both hashes keeps the hash consistent with Equals, which also requires both
            // parts to match.
            return Category.GetHashCode() ^ Book.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }
            if (this == obj) { return true; }
            var other = obj as LibraryItem;
            if (other?.Category == null || other.Book == null || Category == null || Book == null) { return false; }

            return Category.Equals(other.Category) && Book.Equals(other.Book);
        }
    }
}
