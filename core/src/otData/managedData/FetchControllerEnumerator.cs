/*
 * Walks every row of every section of an otFetchController in order, turning each stored id into a
 * T with the supplied builder. MoveNext only moves a section and row position, querying the
 * controller's counts on every call. Current reads the id at that position lazily, each time it is
 * read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace core.otData.managedData
{
    internal class FetchControllerEnumerator<T> : IEnumerator<T> where T : IManagedData
    {
        private readonly otFetchController _fetchController;
        private readonly Func<long, T> _builder;
        private int _sectionId;
        /// <summary>
        /// Starting at -1 makes the first MoveNext land on row 0 of section 0.
        /// </summary>
        private int _rowId = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="FetchControllerEnumerator{T}"/> class.
        /// </summary>
        /// <param name="fetchController">The fetch controller.</param>
        /// <param name="builder">The builder.</param>
        /// <exception cref="ArgumentNullException">fetchController</exception>
        public FetchControllerEnumerator([NotNull] otFetchController fetchController, [NotNull] Func<long, T> builder)
        {
            if (fetchController == null)
            {
                throw new ArgumentNullException(nameof(fetchController));
            }
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            _fetchController = fetchController;
            _builder = builder;
        }

        public bool MoveNext()
        {
            _rowId++;

            // Sections with no rows are skipped, so a move never stops on an empty section.
            while (_rowId >= _fetchController.GetTotalRowsInSection(_sectionId))
            {
                _sectionId++;
                _rowId = 0;

                // With zero sections, GetTotalRowsInSection(0) gives 0, so the loop moves to
                // section 1 and stops here at once.
                if (_sectionId >= _fetchController.GetTotalSections())
                {
                    return false;
                }
            }

            return true;
        }

        public void Reset()
        {
            _sectionId = 0;
            _rowId = -1;
        }

        public T Current
        {
            get
            {
                var ret = _fetchController.GetManagedDataIDAt(_sectionId, _rowId);
                if (ret != null)
                {
                    return _builder(ret.GetValue());
                }

                // Past the last section GetManagedDataIDAt finds no id, so Current yields
                // default(T) instead of building anything.
                return default(T);
            }
        }

        object IEnumerator.Current => this.Current;

        public void Dispose()
        {

        }
    }
}
