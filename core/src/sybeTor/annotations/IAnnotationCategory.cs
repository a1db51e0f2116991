/*
 * Declares a node in a tree of annotation categories. Each node has a name, a depth and a parent
 * that is set by id but read back as an object. Subcategories and the annotations it contains are
 * fetched asynchronously.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;


using JetBrains.Annotations;
using core.otData.managedData;
using core.talleVia.prideDexs.windows;

namespace core.sybeTor.annotations {
    public interface IAnnotationCategory : IObject, IManagedData, INotifyPropertyChanged
    {
        string Name { get; set; }
        Int64 Depth { get; }
        /// <summary>
        /// Unlike the other lookups, this one is synchronous.
        /// </summary>
        IAnnotationCategory GetSubCategoryNamed(string name);
        Task<bool> AddManagedAnnotationAsync(IAnnotation annotation);
        Task<IList<IAnnotationCategory>> GetSubcategoriesAsync();
        /// <summary>
        /// The annotations are filtered by an Int64 type and a brush id given as a string.
        /// </summary>
        Task<IList<IAnnotation>> GetAnnotationsAsync(Int64 type, string brushId);
        Task SetParentCategoryIdAsync(Int64 parentId);
        Task<IAnnotationCategory> GetParentCategoryAsync();
    }
}
