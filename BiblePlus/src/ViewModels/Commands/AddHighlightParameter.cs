/*
 * Pairs a highlighter with a web text view in one object whose two fields are set only in the
 * constructor. The constructor rejects a null for either argument, so both fields are always set.
 */
using core.sybeTor.annotations;
using core.melreTor.webTextView;
using JetBrains.Annotations;
using System;

namespace BiblePlus.ViewModels.Commands
{
    public class AddHighlightParameter
    {
        public readonly IAnnotationHighlighter Brush;
        public readonly IWebTextView WebTextView;

        public AddHighlightParameter([NotNull] IAnnotationHighlighter brush, [NotNull] IWebTextView textView)
        {
            if (brush == null) throw new ArgumentNullException(nameof(brush));
            if (textView == null) throw new ArgumentNullException(nameof(textView));

            Brush = brush;
            WebTextView = textView;
        }
    }
}
