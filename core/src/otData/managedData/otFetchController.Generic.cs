#region using statements

using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;

#endregion using statements

namespace core.otData.managedData
{
    /// <summary>Provides the fetch controller for a specific data type.</summary>
    /// <typeparam name="T">The data type to be used.</typeparam>
    internal class otFetchController<T> : otFetchController, IFetchController<T>
        where T : IManagedData
    {
        /// <summary>
        /// Turns each row id into an item of type T for enumeration.
        /// </summary>
        private readonly Func<long, T> _builder;

        /// <summary>Initializes a new instance of the <see cref="otFetchController{T}"/> class.</summary>
        /// <param name="manager">The manager.</param>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="builder">The builder.</param>
        public otFetchController(otManagedDataManager manager, string tableName, [NotNull] Func<long, T> builder)
            : base(manager, tableName)
        {
            // The base constructor has already run and registered listeners before this check can
            // throw.
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            _builder = builder;
        }

        /// <summary>This returns the enumerator for this list object.</summary>
        /// <returns>The enumerator to use.</returns>
        public virtual IEnumerator GetEnumerator()
        {
                // The non-generic enumerator hands off to the generic one, which builds a new
                // enumerator on each call.
                return ((IEnumerable<T>)this).GetEnumerator();
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
                 return new FetchControllerEnumerator<T>(this, _builder);
        }
    }
}
