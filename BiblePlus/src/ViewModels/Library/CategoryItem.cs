using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using core.sybeTor.library;

namespace BiblePlus.ViewModels.Library
{
    /// <summary>
    /// A library category in the library window: its title and how to fetch its documents.
    /// </summary>
    public class CategoryItem
    {
        public CategoryItem(string title, Func<Task<IList<IDocument>>> accessor)
        {
            Title = title;
            Accessor = accessor;
        }

        public string Title { get; }

        public Func<Task<IList<IDocument>>> Accessor { get; }
    }
}
