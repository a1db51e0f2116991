/*
 * Represents an annotation category as a managed-data row in the categories table, holding a name,
 * a description, a color index and a root flag, and links annotations to it through a mapping
 * table. The mapping table and its column names are found once from the data model's relationships
 * and kept in a static field for RemoveAnnotation. AddAnnotation goes through the annotation
 * manager, passing a blocker value computed from the root flag and the annotation's highlighter
 * and type, and posts a notification on success. The async members run the synchronous methods on
 * the thread pool for IAnnotationCategory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using core.otData.managedData;
using core.otData.sql;
using core.talleVia.application;
using core.talleVia.exception;
using core.talleVia.location;
using core.talleVia.json;
using core.talleVia.util;
using core.talleVia.managedData;
using core.talleVia.types;
using core.talleVia.prideDexs;
using core.talleVia.colors;
using core.melreTor;
using core.melreTor.workspaces;
using otData.erroringpersister;
using otData.managedData;
using core.sybeTor.ePub;
using core.sybeTor.ePub.tokenizer;
using core.sybeTor.ePub.util;
using core.sybeTor.bibleInfo;
using core.sybeTor.util;
using core.sybeTor.location;
using core.sybeTor.library;

namespace core.sybeTor
{
namespace annotations
{
internal partial class otAnnotationCategory: otManagedData, IAnnotationCategory
{
// BEGIN Data Accessors
    public async System.Threading.Tasks.Task<bool> AddAnnotationAsync(IAnnotation annotation)
    {
        // The cast requires the concrete otAnnotation, and any other IAnnotation implementation
        // throws InvalidCastException; a null annotation makes AddAnnotation return false.
        return await System.Threading.Tasks.Task.Run(
            () =>
                AddAnnotation((otAnnotation)annotation));
    }

    public async System.Threading.Tasks.Task<bool> RemoveAnnotationAsync(IAnnotation annotation)
    {
        return await System.Threading.Tasks.Task.Run(
            () =>
                RemoveAnnotation((otAnnotation)annotation));
    }
    public async System.Threading.Tasks.Task<IList<IAnnotation>> GetAnnotationsAsync()
    {
        var results = await System.Threading.Tasks.Task.Run(
            () =>
                GetAnnotations());
        // A null result from GetAnnotations becomes an empty list, so callers never receive null.
        return (results != null) ?
            results.Select(x => (IAnnotation)x).ToList() :
            new List<IAnnotation>();
    }



    /*
     Color index which maps to the ot_textColorIndex enumerated colors.
     */
    public int ColorIndex
    {
        get { return GetColorIndex(); }
        set
        {
            // Writes the column and saves at once.
            SetColorIndex(value);
            Save();
            RaisePropertyChanged();
        }
    }

    /*
     Flag to signify if this category is the 'Uncategorized' category present in all
     annotation databases.
     */
    public bool IsRoot
    {
        get { return GetRoot(); }
    }
    public string Name
    {
        get { return (string)(GetName() ?? string.Empty); }
        set
        {
            SetName(value);
        }
    }
    public string Description
    {
        get { return (string)(GetDescription() ?? string.Empty); }
        set
        {
            SetDeprecatedDescription(value);
            RaisePropertyChanged();
        }
    }

    internal virtual otString GetName()
    {
        return this.getStringAtColumnNamed(ANNOTATION_CATEGORY_NAME_COL_WCHAR);
    }
    internal virtual void SetName(otString Name)
    {
        otString currentName = GetName();
        // Writes only on change; a null new value over a null column leaves the column untouched.
        if((currentName == null && Name != null) || currentName != null && (!currentName.Equals(Name, true)))
        {
            putStringAtColumnNamed(ANNOTATION_CATEGORY_NAME_COL_WCHAR, Name);
        }
    }
    internal virtual otString GetDeprecatedDescription()
    {
        return this.getStringAtColumnNamed(ANNOTATION_CATEGORY_DESC_COL_WCHAR);
    }
    internal virtual otString GetDescription()
    {
        // A null description reads as an empty otString; the column is read twice in this
        // expression.
        return (otString)(GetDeprecatedDescription() == null?
            otString.CreateString(""):GetDeprecatedDescription());
    }

    internal virtual void SetDeprecatedDescription(otString description)
    {
        otString DeprecatedDescription = description;
        putStringAtColumnNamed(ANNOTATION_CATEGORY_DESC_COL_WCHAR, DeprecatedDescription);
    }
// END Data Accessors

    //IOBJECT constants
// BEGIN Constants
    internal const string ANNOTATION_CATEGORY_ADDED_NOTIFICATION_WCHAR = "AddedAnnotationCategoryData";
    
    internal const string ANNOTATION_CATEGORY_TABLE_NAME_WCHAR = "categories";
    internal const long ANNOTATION_CATEGORY_NAME_COL_ID = 1L;
    internal const string ANNOTATION_CATEGORY_NAME_COL_WCHAR = "name";
    internal const long ANNOTATION_CATEGORY_DESC_COL_ID = 2L;
    internal const string ANNOTATION_CATEGORY_DESC_COL_WCHAR = "description";
    internal const long ANNOTATION_CATEGORY_COLORINDEX_COL_ID = 3L;
    internal const string ANNOTATION_CATEGORY_COLORINDEX_COL_WCHAR = "color_index";
    internal const long ANNOTATION_CATEGORY_ISROOT_COL_ID = 4L;
    internal const string ANNOTATION_CATEGORY_ISROOT_COL_WCHAR = "is_root";
    
    /// <summary>
    /// Lazily built table model shared by all category instances.
    /// </summary>
    static otTableModel mTableModel = null;
    /// <summary>
    /// Cached mapping names for the annotation-category link, built by
    /// GetAnnotationToCategoryMapTableStrings.
    /// </summary>
    static imutable_otManagedDataMappingTableStrings mAnnotationToCategoryMapping = null;
// END Constants

// BEGIN Member data
    private otAnnotationManager mManager;
// END Member data

// BEGIN Member methods

    public otAnnotationCategory(long iuid, otAnnotationManager manager): base(iuid,TableName(),(manager != null) ? manager.GetManagedDataContext() : null)
    {
        mManager = manager;
    }

    // Overridden methods
    public override otString GetTableName()
    {
        return TableModel().GetTableName();
    }
    /**************************** static Methods ****************************/
    public static otString TableName()
    {
        return TableModel().GetTableName();
    }
    public static otTableModel TableModel()
    {
        // Built once: four optional columns, none with a default value.
        if (mTableModel == null)
        {
            mTableModel = new otTableModel(ANNOTATION_CATEGORY_TABLE_NAME_WCHAR);

            otTableModelAttribute attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_CATEGORY_NAME_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_STRING);
            attribute.SetOptional(true);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;

            attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_CATEGORY_DESC_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_STRING);
            attribute.SetOptional(true);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;

            attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_CATEGORY_COLORINDEX_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_INT64);
            attribute.SetOptional(true);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;

            attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_CATEGORY_ISROOT_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_INT64);
            attribute.SetOptional(true);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;
        }
        return mTableModel;
    }

    public static otManagedDataMappingTableStrings GetAnnotationToCategoryMapTableStrings()
    {
        if (mAnnotationToCategoryMapping == null)
        {
            // Uses the data model without a null check, so the manager's data model must already
            // exist when this is called.
            otTableModel tableModel = otAnnotationManager.DataModel().GetTableModel(TableName());
            otArray<otTableModelRelationship> relationships = tableModel.GetAllRelationships();
            if (relationships != null)
            {
                int count = relationships.Length();
                for (int i = 0; i < count; i++)
                {
                    otTableModelRelationship relationship = relationships.GetAt(i);

                    // Stops at the first relationship pointing to the annotations table. The
                    // stored strings put the inverse side's id column second, which
                    // RemoveAnnotation reads as the annotation id column, and the forward side's
                    // id column third, which it reads as the category id column. With no match the
                    // cache stays null and the next call searches again.
                    if (relationship.GetDestinationTable() != null && relationship.GetDestinationTable().GetTableName().Equals(
                        otAnnotation.TableName(), true)
                    )
                    {
                        otTableModelRelationship inverseRelationship = relationship.GetInverseRelationship();
                        mAnnotationToCategoryMapping = new imutable_otManagedDataMappingTableStrings
                            (inverseRelationship.GetToManyInverseMappingTableName(),
                             inverseRelationship.GetToManyAndInverseMappingTableIdColName(),
                             relationship.GetToManyAndInverseMappingTableIdColName());
                        break;
                    }
                }
            }
            relationships = null;
        }
        return mAnnotationToCategoryMapping;
    }

    // Public

    /**
     * @return An array of annotations (otAnnotation objects) that are associated with this category, or null if
     *         no associated ids could be fetched.
     */
    public virtual otArray<otAnnotation> GetAnnotations()
    {
        otMutableArray<otAnnotation> aAnns = null;
        // Annotation ids linked to this category, ordered by rowid ascending; the final false is
        // passed through to GetAssociatedObjectIds.
        otArray<otInt64> aAnnIDs = mManager.GetAssociatedObjectIds(this, otAnnotation.TableName(),
                                                                   "rowid ASC",
                                                                   false);
        // Returns null when the ids could not be fetched, and an empty array when none are linked.
        if (aAnnIDs != null)
        {
            aAnns = new otMutableArray<otAnnotation>();
            int annCount = aAnnIDs.Length();
            for (int i = 0; i < annCount; i++)
            {
                otAnnotation annotation = mManager.CreateExistingManagedAnnotationHavingId(aAnnIDs.GetAt(i).GetValue());
                aAnns.Append(annotation);
            }
        }
        return aAnns;
    }
    /*
 Color index which maps to the ot_textColorIndex enumerated colors.
 */
    public virtual int GetColorIndex()
    {
        return (int)getInt64AtColumnNamed(ANNOTATION_CATEGORY_COLORINDEX_COL_WCHAR);
    }

    public virtual void SetColorIndex(int colorIndex)
    {
        putInt64AtColumnNamed(ANNOTATION_CATEGORY_COLORINDEX_COL_WCHAR, colorIndex);
    }

    /*
 Flag to signify if this category is the 'Uncategorized' category present in all
 annotation databases.
 */
    public virtual bool GetRoot()
    {
        // Any nonzero stored value counts as root.
        return (getInt64AtColumnNamed(ANNOTATION_CATEGORY_ISROOT_COL_WCHAR) == 0) ? false : true;
    }

    public virtual void SetRoot(bool root)
    {
        long trueAndRoot = root ? 1L : 0L;
        putInt64AtColumnNamed(ANNOTATION_CATEGORY_ISROOT_COL_WCHAR, trueAndRoot);
    }

    /**
     * @param annotation
     * @return A bool for results;
     */
    public virtual bool AddAnnotation(otAnnotation annotation)
    {
        bool result = false;
        if (annotation != null)
        {
            // The blocker passed to the association is one of the ANNOTATION_CATEGORY_BLOCK_*
            // values plus 999.
            long categoryBlocker = 0L;
            const int CATEGORY_BLOCKER = 999;
            otAnnotationHighlighter hl = annotation.GetCachedHighlighter();

            // For the root category: start from enable-all, switch to the non-yellow variant when
            // the cached highlighter's brush id is not 3, then switch to the highlights variant
            // when the annotation is a highlight, so the later check wins. Without a highlighter,
            // the root keeps enable-all even for highlights.
            if(this.GetRoot())
            {
                categoryBlocker = (long)(ANNOTATION_CATEGORY_BLOCK_ENABLE_ALL + CATEGORY_BLOCKER);
                if (hl != null)
                {
                    if (hl.GetBrushId() != 3)
                    {
                        categoryBlocker = (long)(ANNOTATION_CATEGORY_BLOCK_ENABLE_NON_YELLOW_HIGHLIGHTER + CATEGORY_BLOCKER);
                    }

                    if(annotation.GetAnnotationTypeId() == otAnnotation.ANNOTATIONS_HIGHLIGHT_TYPE_ID)
                    {
                        categoryBlocker = (long)(ANNOTATION_CATEGORY_BLOCK_ENABLE_HIGHLIGHTS + CATEGORY_BLOCKER);
                    }
                }
            }
            else
            {
                // Non-root categories always use enable-all.
                categoryBlocker = (long)(ANNOTATION_CATEGORY_BLOCK_ENABLE_ALL + CATEGORY_BLOCKER);
            }

            if (mManager != null)
            {
                result = mManager.AssociateManagedDataObjects(annotation, this, categoryBlocker);
                if (result)
                {
                    // The notification is posted only after a successful association, with the
                    // manager as the sender.
                    otNotificationCenter.Instance().PostNotification((otObject)mManager, ANNOTATION_CATEGORY_ADDED_NOTIFICATION_WCHAR, this);
                }
            }
        }

        return result;
    }

    /**
     * @param annotation The annotation whose mapping to this category is removed.
     * @return bool results.
     */
    public virtual bool RemoveAnnotation(otAnnotation annotation)
    {
        bool result = false;
        if (annotation != null)
        {
            otManagedDataContext mgrContext = GetManagedDataContext();
            if (mgrContext != null)
            {
                // The mapping names come from the cached relationship lookup.
                otManagedDataMappingTableStrings mappingStrings = GetAnnotationToCategoryMapTableStrings();
                otString tableName = mappingStrings.GetMappingTableName();
                otString annotationIdColName = mappingStrings.GetLeftMappingColName();
                otString myIdColName = mappingStrings.GetRightMappingColName();

                otFetchRequest request = new otFetchRequest(tableName);

                otSQLArgs predArgs = new otSQLArgs();
                predArgs.AddInt64(annotation.GetObjectId());
                predArgs.AddInt64(GetObjectId());

                // Create the predicate and add it to the fetch request
                otFetchPredicate pred = new otFetchPredicate(otString.StringWithFormat("SELECT * FROM %1$@ WHERE %2$@ = ? AND %3$@ = ?", tableName.ToPlatformString(), annotationIdColName.ToPlatformString(), myIdColName.ToPlatformString()), predArgs);
                request.SetPredicate(pred);
                pred = null;
                predArgs = null;

                // Every mapping row for this annotation and category is removed; the result is
                // true if any removal succeeded and false if none existed or all failed.
                otArray<otInt64> results = mgrContext.PerformFetchRequest(request);
                request = null;
                if (results != null)
                {
                    int count = results.Length();
                    for (int i = 0; i < count; i++)
                    {
                        otInt64 mappingId = results.GetAt(i);
                        // this will return after all the mapping rows have been removed regardless of their return values.
                        if (mgrContext.RemoveMappingTableRowHavingId(mappingId.GetValue(), tableName))
                        {
                            result = true;
                        }
                    }
                }
            }
        }

        return result;
    }
// END Member methods
}
}
}
