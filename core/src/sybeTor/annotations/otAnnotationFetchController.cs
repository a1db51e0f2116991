/*
 * Runs fetches against the annotations table and turns each section's record ids into otAnnotation
 * objects through the manager. Objects are looked up in a per-section row cache first and stored
 * there when first created. Results are also exposed as an IEnumerable<IAnnotation> that walks
 * sections, then rows. The controller reloads when notified that rows were created in or removed
 * from the annotations table, the tag mapping table or the category mapping.
 */
using System;
using System.Collections;
using core.otData.managedData;
using core.otData.sql;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;

using System.Collections.Generic;
using System.Linq;

namespace core.sybeTor.annotations
{
	internal class otAnnotationFetchController : otFetchController, IAnnotationFetchController
	{
		private otAnnotationManager mManager;

		IEnumerator<IAnnotation> IEnumerable<IAnnotation>.GetEnumerator()
		{
			return new AnnotationFetchControllerEnumerator(this);
		}

		public IEnumerator GetEnumerator()
		{
			return ((IEnumerable<IAnnotation>)this).GetEnumerator();
		}

		/// <summary>
		/// Reads the controller live rather than a snapshot, so a ReloadData during enumeration
		/// changes which sections, rows and objects it sees.
		/// </summary>
		private class AnnotationFetchControllerEnumerator : IEnumerator<IAnnotation>
		{
			private readonly otAnnotationFetchController _fetchController;
			private int _sectionId;
			private int _rowId = -1;

			public AnnotationFetchControllerEnumerator(otAnnotationFetchController fetchController)
			{
				if (fetchController == null)
				{
					throw new ArgumentNullException(nameof(fetchController));
				}

				_fetchController = fetchController;
			}

			public bool MoveNext()
			{
				// With sections holding 2, 0 and 1 rows, successive moves land on (0,0), (0,1),
				// (2,0), and the next one returns false.
				_rowId++;
				// Sections with no rows are skipped, so a move never stops on an empty section.
				while (_rowId >= _fetchController.GetTotalRowsInSection(_sectionId))
				{
					_sectionId++;
					_rowId = 0;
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

			/// <summary>
			/// Every read goes through GetAnnotationAt, hitting the row cache or creating the
			/// object.
			/// </summary>
			public IAnnotation Current => _fetchController.GetAnnotationAt(_sectionId, _rowId);

			object IEnumerator.Current => Current;

			public void Dispose()
			{
			}
		}

		public otAnnotationFetchController(otAnnotationManager annotationContextManager) : base(annotationContextManager, "annotations")
		{
			this.mManager = annotationContextManager;
		}

		/// <summary>
		/// Builds a fresh object per id without using the row cache; returns null when the section
		/// has no ids, and skips ids whose object could not be created.
		/// </summary>
		public virtual otArray<otAnnotation> GetResultsAsAnnotationsForSection(long section)
		{
			otMutableArray<otAnnotation> annoResults = null;
			otArray<otInt64> ids = this.GetResultIdsForSection(section);
			if ((ids != null) && (ids.Length() > 0))
			{
				annoResults = new otMutableArray<otAnnotation>();
				int count = ids.Length();
				for (int i = 0; i < count; i++)
				{
					otInt64 temp = ids.GetAt(i);
					if (temp != null)
					{
						otAnnotation anno = this.mManager.CreateExistingManagedAnnotationHavingId(temp.GetValue());
						if (anno != null)
						{
							annoResults.Append(anno);
						}
						anno = null;
					}
				}
			}
			return annoResults;
		}

		public virtual otAnnotation GetAnnotationAt(long section, long row)
		{
			otAnnotation anno = null;
			otArray<otInt64> ids = this.GetResultIdsForSection(section);
			// A row at or past the end of the section gives null.
			if ((ids != null) && (row < ids.Length()))
			{
				otInt64 recordId = ids.GetAt(row);
				otDictionaryCache cach = this.getRowCacheForSection((int)section);
				if (cach != null)
				{
					anno = cach.GetValueForKey(recordId) as otAnnotation;
				}
				if (anno == null)
				{
					anno = this.mManager.CreateExistingManagedAnnotationHavingId(recordId.GetValue());
					if ((anno != null) && (cach != null))
					{
						cach.SetValueForKey(recordId, anno);
					}
				}
			}
			return anno;
		}

		public override void HandleNotification(otObject sender, string notificationName, otObject notificationData)
		{
			if ((notificationName == "CreateNewManagedDataObjectInTable") || (notificationName == "RemovedManagedDataObjectFromTable"))
			{
                // The mapping table name strings are rebuilt before they are compared with the
                // notification data.
                otAnnotation.BuildAnnotationsToTagMappingTableStrings();

                otString keyString = notificationData as otString;
				if (keyString != null)
				{
					if ((keyString.Equals((string)otAnnotation.ANNOTATION_TO_USER_TAG_MAPPING_TABLE_NAME, true)) ||
						(keyString.Equals((string)otAnnotation.ANNOTATION_TO_CATEGORY_MAPPING_COLUMN_NAME, true)) ||
						(keyString.Equals("annotations", true)))
					{
						this.ReloadData();
					}
				}
			}
		}
	}
}
