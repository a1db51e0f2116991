/*
 * Represents a highlighter as a managed-data row in the highlighters table, storing a name, a
 * brush id (default 3) and an active flag (default true), and links annotations to it through a
 * mapping table. The property setters write the column, save and raise a change notification.
 * Mapping names for the annotation link are resolved once from the data model's relationships and
 * cached statically for RemoveAnnotation, while AddAnnotation goes through the annotation manager.
 * GetAnnotationsAsync runs GetAnnotations on the thread pool and copies the result into an
 * ObservableCollection.
 */
using System;
using System.Collections.ObjectModel;
using core.otData.managedData;
using core.otData.sql;
using core.talleVia.application;
using core.talleVia.colors;
using core.talleVia.exception;
using core.talleVia.json;
using core.talleVia.image;
using core.talleVia.events;
using core.talleVia.util;
using core.talleVia.types;
using core.talleVia.prideDexs;
using core.talleVia.prideDexs.windows;
using core.melreTor;
using core.melreTor.normal;
using core.melreTor.workspaces;
using core.sybeTor.ePub;
using core.sybeTor.ePub.tokenizer;
using core.sybeTor.ePub.util;
using otData.managedData;
using core.sybeTor.util;
using core.sybeTor.location;
using core.sybeTor.library;
using otData.erroringpersister;

namespace core.sybeTor
{
namespace annotations
{
internal partial class otAnnotationHighlighter: otManagedData, IAnnotationHighlighter
{
// BEGIN Data Accessors
    public async System.Threading.Tasks.Task<ObservableCollection<IAnnotation>> GetAnnotationsAsync(bool includeDeleted)
    {
        return await System.Threading.Tasks.Task.Run(
            () =>
            {
                var results = GetAnnotations(includeDeleted);
                // A null result becomes an empty collection.
                var len = results?.Length() ?? 0;

                var coll = new ObservableCollection<IAnnotation>();
                if (len > 0)
                {
                    for(int i = 0; i < len; i++)
                    {
                        var ann = results.GetAt(i);
                        // Items are added in the order GetAnnotations returns them, which is
                        // ascending id.
                        coll.Add(ann);
                    }
                }
                return coll;
            });
    }


    public int BrushId
    {
        get { return GetBrushId(); }
        set
        {
            // Each setter writes the column, saves at once and then notifies.
            SetBrushId(value);
            Save();
            RaisePropertyChanged();
        }
    }
    public bool IsActive
    {
        get { return GetActive(); }
        set
        {
            SetActive(value);
            Save();
            RaisePropertyChanged();
        }
    }
    public string Name
    {
        get { return (string)(GetName() ?? string.Empty); }
        set
        {
            SetName(value);
            Save();
            RaisePropertyChanged();
        }
    }

    async System.Threading.Tasks.Task<bool> IAnnotationHighlighter.RemoveAnnotationAsync(IAnnotation annotation)
    {
        // The cast requires the concrete otAnnotation; any other IAnnotation implementation throws
        // InvalidCastException.
        return await System.Threading.Tasks.Task.Run(
            () =>
                RemoveAnnotation((otAnnotation)annotation));
    }

    public async System.Threading.Tasks.Task<bool> AddAnnotationAsync(
        IAnnotation annotation)
    {
        return await System.Threading.Tasks.Task.Run(
            () =>
                AddAnnotation((otAnnotation)annotation));
    }
// END Data Accessors

    //IOBJECT constants
// BEGIN Constants
    internal const string ANNOTATIONS_HIGHLIGHTER_DELETED_NOTIFICATION_WCHAR = "DeletedAnnotationHighlighterData";
    internal const string ANNOTATIONS_HIGHLIGHTER_ADDED_NOTIFICATION_WCHAR = "AddedAnnotationHighlighterData";

    internal const string ANNOTATION_HIGHLIGHTER_TABLE_NAME_WCHAR = "highlighters";
    internal const long ANNOTATION_HIGHLIGHTER_NAME_COL_ID = 1L;
    internal const string ANNOTATION_HIGHLIGHTER_NAME_COL_WCHAR = "name";
    internal const long ANNOTATION_HIGHLIGHTER_BRUSHID_COL_ID = 2L;
    internal const string ANNOTATION_HIGHLIGHTER_BRUSHID_COL_WCHAR = "brush_id";
    internal const long ANNOTATION_HIGHLIGHTER_ACTIVE_COL_ID = 3L;
    internal const string ANNOTATION_HIGHLIGHTER_ACTIVE_COL_WCHAR = "active";

    /// <summary>
    /// Shared table model, built once by TableModel.
    /// </summary>
    static otTableModel mTableModel = null;
    /// <summary>
    /// Cached mapping names for the annotation-highlighter link, built by
    /// GetAnnotationToHighlightMapTableStrings.
    /// </summary>
    static imutable_otManagedDataMappingTableStrings mAnnotationToHighlightMapping = null;
// END Constants

// BEGIN Member data
    private otAnnotationManager mManager;
    /// <summary>
    /// Cached values that the constructor and SetLockedToCachedValues set to true, 0 and null.
    /// </summary>
    private bool bCachedActiveValue;
    private int iCachedBrushIDValue;
    private otString mCachedName;
// END Member data

// BEGIN Member methods

    public otAnnotationHighlighter(long iuid, otAnnotationManager manager): base(iuid,TableName(),(manager != null) ? manager.GetManagedDataContext() : null)
    {
        mManager = manager;
        bCachedActiveValue = true;
        iCachedBrushIDValue = 0;
        mCachedName = null;
    }

/**
     Converts the object into a JSON-supporting representation.

     Note: this method must not return nil.

     @return JSON-ready object
     @see IJSONSupport
     */
    public IJsonValue ToJsonValue()
    {
        // Only the id is emitted, and the returned object is always non-null.
        var jsonObj = otJsonUtility.CreateObject();
        jsonObj.AddInt64("id", GetObjectId());
        return jsonObj;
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
        if (mTableModel == null)
        {
            // Brush id is required and defaults to 3; active is optional and defaults to true.
            mTableModel = new otTableModel(ANNOTATION_HIGHLIGHTER_TABLE_NAME_WCHAR);

            otTableModelAttribute attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_HIGHLIGHTER_NAME_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_STRING);
            attribute.SetOptional(true);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;

            attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_HIGHLIGHTER_BRUSHID_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_INT64);
            attribute.SetOptional(false);
            attribute.SetDefaultValue(3);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;

            attribute = new otTableModelAttribute();
            attribute.SetName(ANNOTATION_HIGHLIGHTER_ACTIVE_COL_WCHAR);
            attribute.SetType(otDataModel.MODEL_TYPE_INT64);
            attribute.SetOptional(true);
            attribute.SetDefaultValue(true);
            attribute.SetUnique(false);
            mTableModel.AddAttribute(attribute);
            attribute = null;
        }
        return mTableModel;
    }

    public static otManagedDataMappingTableStrings GetAnnotationToHighlightMapTableStrings()
    {
        if (mAnnotationToHighlightMapping == null)
        {
            // Uses the annotation manager's data model without a null check, so that model must
            // already exist when this is called.
            otTableModel tableModel = otAnnotationManager.DataModel().GetTableModel(TableName());
            otArray<otTableModelRelationship> relationships = tableModel.GetAllRelationships();

            if (relationships != null)
            {
                int count = relationships.Length();
                for (int i = 0; i < count; i++)
                {
                    otTableModelRelationship relationship = relationships.GetAt(i);

                    // Stops at the first relationship that targets the annotations table.
                    // RemoveAnnotation reads the second constructor argument as the annotation id
                    // column and the third as the highlighter id column. With no match the cache
                    // stays null and the next call searches again.
                    if (relationship.GetDestinationTable() != null && relationship.GetDestinationTable().GetTableName().Equals(
                        otAnnotation.TableName(), true)
                    )
                    {
                        otTableModelRelationship inverseRelationship = relationship.GetInverseRelationship();
                        mAnnotationToHighlightMapping = new imutable_otManagedDataMappingTableStrings
                            (inverseRelationship.GetToManyInverseMappingTableName(),
                             inverseRelationship.GetToManyAndInverseMappingTableIdColName(),
                             relationship.GetToManyAndInverseMappingTableIdColName());
                        break;
                    }
                }
            }
            relationships = null;
        }
        return mAnnotationToHighlightMapping;
    }

    // Public

    public virtual void SetLockedToCachedValues(bool locked)
    {
        // Resets the cached name to null, active to true and brush id to 0, the same values the
        // constructor sets; otAnnotation.GetCachedHighlighter calls this on the highlighter it
        // caches.
        mCachedName = null;
        bCachedActiveValue = true;
        iCachedBrushIDValue = 0;
    }
    // Getters and setters
    public virtual int GetBrushId()
    {
        // Reads the brush column from the row on each call.
        return (int)getInt64AtColumnNamed(ANNOTATION_HIGHLIGHTER_BRUSHID_COL_WCHAR);
    }

    public virtual void SetBrushId(int brushId)
    {
        putInt64AtColumnNamed(ANNOTATION_HIGHLIGHTER_BRUSHID_COL_WCHAR, brushId);
    }

    public virtual bool GetActive()
    {
        // Any nonzero stored value counts as active.
        return (getInt64AtColumnNamed(ANNOTATION_HIGHLIGHTER_ACTIVE_COL_WCHAR) == 0) ? false : true;
    }

    public virtual void SetActive(bool active)
    {
        long activeVal = active ? 1 : 0;
        putInt64AtColumnNamed(ANNOTATION_HIGHLIGHTER_ACTIVE_COL_WCHAR, activeVal);
    }

    public virtual otString GetName()
    {
        return getStringAtColumnNamed(ANNOTATION_HIGHLIGHTER_NAME_COL_WCHAR);
    }

    public virtual void SetName(otString name)
    {
        putStringAtColumnNamed(ANNOTATION_HIGHLIGHTER_NAME_COL_WCHAR, name);
    }

    /**
     * @param annotation
     * @return YES if the annototion was successfully added as having this highlighter.
     */
    public virtual bool AddAnnotation(otAnnotation annotation)
    {
        bool result = false;
        if (annotation != null)
        {
            if (mManager != null)
            {
                // A plain association with no blocker value, unlike the category association.
                result = mManager.AssociateManagedDataObjects(annotation, this);
            }
        }

        return result;
    }
    /**
     * @param annotation
     * @return YES if the mapping row was successfully deleted, otherwise NO.
     */
    public virtual bool RemoveAnnotation(otAnnotation annotation)
    {
        bool result = false;
        if (annotation != null)
        {
            otManagedDataContext context = GetManagedDataContext();
            if (context != null)
            {
                otManagedDataMappingTableStrings mappingStrings = GetAnnotationToHighlightMapTableStrings();
                otString tableName = mappingStrings.GetMappingTableName();
                otString annotationIdColName = mappingStrings.GetLeftMappingColName();
                otString myIdColName = mappingStrings.GetRightMappingColName();

                otFetchRequest request = new otFetchRequest(tableName);

                otSQLArgs predArgs = new otSQLArgs();
                predArgs.AddInt64(annotation.GetObjectId());
                predArgs.AddInt64(GetObjectId());

                // Create the predicate and add it to the fetch request
                otFetchPredicate pred = new otFetchPredicate(otString.StringWithFormat("SELECT * FROM %1$@ WHERE %2$@ = ? AND %3$@ = ?",
                                                                                       tableName.ToPlatformString(),
                                                        annotationIdColName.ToPlatformString(), myIdColName.ToPlatformString()), predArgs);
                request.SetPredicate(pred);
                pred = null;
                predArgs = null;

                // Every mapping row for this annotation and highlighter is removed; the result is
                // true if at least one removal succeeded.
                otArray<otInt64> results = context.PerformFetchRequest(request);
                request = null;
                if (results != null)
                {
                    int count = results.Length();
                    for (int i = 0; i < count; i++)
                    {
                        otInt64 mappingId = results.GetAt(i);
                        // this will return after all the mapping rows have been removed regardless of their return values.
                        if (context.RemoveMappingTableRowHavingId(mappingId.GetValue(), tableName))
                        {
                            result = true;
                        }
                    }
                }
            }
        }

        return result;
    }

    public virtual otArray<otAnnotation> GetAnnotations(bool includeDeleted)
    {
        otMutableArray<otAnnotation> aAnns = null;
        // Uses otAnnotation.TableName() as the target table, ordered by id, and optionally includes
        // deleted rows.
        otArray<otInt64> annIds = GetAssociatedObjectIds(otAnnotation.TableName(), "id ASC", includeDeleted);

        if (annIds != null)
        {
            aAnns = new otMutableArray<otAnnotation>();
            int ANNOTATION_COUNT = annIds.Length();
            for (int i = 0; i < ANNOTATION_COUNT; i++)
            {
                // Annotations are created through this highlighter's manager.
                otAnnotation ann = mManager.CreateExistingManagedAnnotationHavingId(annIds.GetAt(i).GetValue());
                aAnns.Append(ann);
            }
        }
        return aAnns;
    }
// END Member methods
}
}
}
