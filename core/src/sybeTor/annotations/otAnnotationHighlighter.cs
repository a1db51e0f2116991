/*
 * Maps one row of the "highlighters" table to a highlighter object. Name, RGB color, intensity,
 * brush id and user sort index are read and written through the base class's named-column
 * accessors, and the static TableModel() describes those columns and their defaults. The brush id
 * carries both style and size: 1–4 are brushes, 101–104 outlines, 201–204 underlines and 301–304
 * pens, with the last digit giving the line width. The style tests, GetLineWidth,
 * GetBrushImageName and the BrushType and Thickness properties all derive from that one number.
 * The bindable properties write a column, save the row and then raise a property change. A lock
 * flag lets brush id, intensity, color and image name come from per-instance caches, and the
 * manager given at construction supplies the data context used to find annotations that reference
 * this highlighter.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using core.otData.managedData;
using core.otData.sql;
using core.talleVia.graphics;
using core.talleVia.json;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;
using core.pelmeTia;

#endregion

namespace core.sybeTor.annotations
{
    /// <summary>
    /// Implements IAnnotationHighlighter; the interface's highlight list goes through an explicit
    /// member that converts the otArray result to an IList.
    /// </summary>
    internal class otAnnotationHighlighter : otManagedData, IAnnotationHighlighter
    {
        //----[internal constants]---------------------------------------------

        // HIGHLIGHTER BRUSHES
        internal const int HIGHLIGHTER_BRUSH_DEFAULT = 1;
        /// <summary>
        /// BRUSH_1 has the same value as HIGHLIGHTER_BRUSH_DEFAULT and as the 1L default that
        /// TableModel() gives the brush_id column.
        /// </summary>
        internal const int HIGHLIGHTER_BRUSH_1 = 1;
        internal const int HIGHLIGHTER_BRUSH_2 = 2;
        internal const int HIGHLIGHTER_BRUSH_3 = 3;
        internal const int HIGHLIGHTER_BRUSH_4 = 4;

        // HIGHLIGHTER OUTLINES
        internal const int HIGHLIGHTER_OUTLINE_1 = 101;
        /// <summary>
        /// Outline ids are recognized by IsOutlineHighlighter and GetLineWidth. The BrushType
        /// getter still reports them as Brush, and GetBrushImageName assigns them no image.
        /// </summary>
        internal const int HIGHLIGHTER_OUTLINE_2 = 102;
        internal const int HIGHLIGHTER_OUTLINE_3 = 103;
        internal const int HIGHLIGHTER_OUTLINE_4 = 104;

        // HIGHLIGHTER UNDERLINES
        internal const int HIGHLIGHTER_UNDERLINE_1 = 201;
        /// <summary>
        /// Underline ids are what UnderlineThicknessMappings produces; the last digit is the width
        /// GetLineWidth returns, so 202 gives 2.
        /// </summary>
        internal const int HIGHLIGHTER_UNDERLINE_2 = 202;
        internal const int HIGHLIGHTER_UNDERLINE_3 = 203;
        internal const int HIGHLIGHTER_UNDERLINE_4 = 204;

        // HIGHLIGHTER PENS
        internal const int HIGHLIGHTER_PEN_1 = 301;
        /// <summary>
        /// Pen ids are checked before underline ids wherever a type is chosen; the last digit is
        /// the width, so 303 gives 3.
        /// </summary>
        internal const int HIGHLIGHTER_PEN_2 = 302;
        internal const int HIGHLIGHTER_PEN_3 = 303;
        internal const int HIGHLIGHTER_PEN_4 = 304;


        //----[private static members]-----------------------------------------

        private static readonly Dictionary<int, long> PenThicknessMappings = new Dictionary<int, long>()
        {
            {1, HIGHLIGHTER_PEN_1},
            {2, HIGHLIGHTER_PEN_2},
            {3, HIGHLIGHTER_PEN_3},
            {4, HIGHLIGHTER_PEN_4}
				};

        /// <summary>
        /// Like the pen table above, this maps a requested Thickness of 1–4 to the matching
        /// underline id. The Thickness setter falls back to HIGHLIGHTER_UNDERLINE_1 for any other
        /// value, such as 0 or 7.
        /// </summary>
        private static readonly Dictionary<int, long> UnderlineThicknessMappings = new Dictionary<int, long>()
        {
            {1, HIGHLIGHTER_UNDERLINE_1},
            {2, HIGHLIGHTER_UNDERLINE_2},
            {3, HIGHLIGHTER_UNDERLINE_3},
            {4, HIGHLIGHTER_UNDERLINE_4}
        };


        //----[internal constants]---------------------------------------------

        // HIGHLIGHTER TABLE
        internal static string ANNOTATION_HIGHLIGHTER_TABLE_NAME_WCHAR = "highlighters";

        // HIGHLIGHTER NAME COLUMN
        internal static long ANNOTATION_HIGHLIGHTER_NAME_COL_ID = 1;
        internal static string ANNOTATION_HIGHLIGHTER_NAME_COL_WCHAR = "name";

        // HIGHLIGHTER COLOR COLUMNS
        internal static long ANNOTATION_HIGHLIGHTER_RED_COL_ID = 2;
        internal static string ANNOTATION_HIGHLIGHTER_RED_COL_WCHAR = "red";
        internal static long ANNOTATION_HIGHLIGHTER_GREEN_COL_ID = 3;
        internal static string ANNOTATION_HIGHLIGHTER_GREEN_COL_WCHAR = "green";
        internal static long ANNOTATION_HIGHLIGHTER_BLUE_COL_ID = 4;
        internal static string ANNOTATION_HIGHLIGHTER_BLUE_COL_WCHAR = "blue";

        // HIGHLIGHTER INTENSITY COLUMN
        internal static long ANNOTATION_HIGHLIGHTER_INTENSITY_COL_ID = 5;
        internal static string ANNOTATION_HIGHLIGHTER_INTENSITY_COL_WCHAR = "intensity";

        // HIGHLIGHTER BRUSH ID COLUMN
        internal static long ANNOTATION_HIGHLIGHTER_BRUSH_ID_COL_ID = 6;
        internal static string ANNOTATION_HIGHLIGHTER_BRUSH_ID_COL_WCHAR = "brush_id";

        // HIGHLIGHTER USER SORT INDEX COLUMN
        internal static long ANNOTATION_HIGHLIGHTER_USER_SORT_INDEX_COL_ID = 7;
        internal static string ANNOTATION_HIGHLIGHTER_USER_SORT_INDEX_COL_WCHAR = "user_sort_index";

        // HIGHLIGHTER TABLE MODEL
        internal static otTableModel mTableModel = null;


        //----[private members]------------------------------------------------

        private otColor mCachedColor;

        /// <summary>
        /// GetBrushImageName clears and refills this same object on each refresh, so a caller
        /// holding the returned reference sees later changes.
        /// </summary>
        private otMutableString mCachedBrushImageName;

        /// <summary>
        /// A value of -1 marks the cache as empty. GetBrushId(true) re-reads the column whenever
        /// the cached value is negative.
        /// </summary>
        private long mCachedBrushId;

        /// <summary>
        /// A value of -1 marks the cache as empty. GetIntensity(true) re-reads the column whenever
        /// the cached value is negative.
        /// </summary>
        private long mCachedIntensity;

        /// <summary>
        /// When true, the style tests, GetLineWidth, GetColor and GetBrushImageName use the cached
        /// values. It is changed only through SetLockedToCachedValues.
        /// </summary>
        private bool mLockedToChachedValues;

        /// <summary>
        /// Left null by the parameterless constructor, in which case GetAssociatedHighlights
        /// returns null.
        /// </summary>
        private otAnnotationManager mManager;


        //----[public getters/setters]-----------------------------------------

        /// <summary>
        ///   cached property binding for the highlighter intennsity value
        /// </summary>
        public long Intensity
        {
            // Reads the column directly, ignoring the cache lock.
            get { return (GetIntensity()); }
            set
            {
                // underlying data accessors
                this.SetIntensity(value);
                // The property change is raised from the continuation after the save task
                // finishes, so the setter returns before listeners hear of the change.
                this.SaveAsync(100).ContinueWith(t =>
                {
                    this.RaisePropertyChanged("Intensity");
                });
            }
        }

        /// <summary>
        ///   cached property binding for the highlighter name value
        /// </summary>
        public String Name
        {
            get { return ((String) GetName()); }
            set
            {
                // underlying data accessors
                this.SetName(value);
                // Unlike Intensity and Color, the name is saved synchronously, and the change is
                // raised before the setter returns.
                this.Save();
                this.RaisePropertyChanged("Name");
            }
        }

        /// <summary>
        ///   cached property binding for the highlighter color value
        /// </summary>
        public IColor Color
        {
            get { return (this.GetColor()); }
            set
            {
                // underlying data accessors
                this.SetColor((otColor) value);
                this.SaveAsync(0).ContinueWith(t =>
                {
                    this.RaisePropertyChanged("Color");
                });
            }
        }

        /// <summary>
        ///   cached property binding for the highlighter brush type
        /// </summary>
        public BrushType BrushType
        {
            get
            {
                // Pen ids are tested before underline ids. Every other id, including outlines and
                // unknown values, reports as Brush; ToJsonValue uses the same order.
                if (this.IsPenUnderlineHighlighter())
                    return BrushType.Pen;
                if (this.IsUnderlineHighlighter())
                    return BrushType.Underline;
                return BrushType.Brush;
            }
            set
            {
                var prevVal = this.GetBrushId();
                // newVal stays -1 unless one of the branches below assigns a new id.
                long newVal = -1;
                // set the first brush of the associated type (had to be a change, ex. brush -> pen")
                switch (value)
                {
                    case BrushType.Brush:
                        if (!this.IsBrushHighlighter())
                            this.SetBrushId(newVal=HIGHLIGHTER_BRUSH_1);
                        break;
                    case BrushType.Pen:
                        if (!this.IsPenUnderlineHighlighter())
                        {
                            // Switching to pen starts at the thinnest pen id. Assigning Thickness
                            // = 1 also runs the Thickness setter, which schedules its own save and
                            // raises a Thickness change.
                            this.SetBrushId(newVal=HIGHLIGHTER_PEN_1);
                            this.Thickness = 1;
                        }
                        break;
                    case BrushType.Underline:
                        if (!this.IsUnderlineHighlighter())
                        {
                            // Same as the pen case: start at the thinnest underline id, and let
                            // the Thickness setter schedule a save and raise a Thickness change.
                            this.SetBrushId(newVal=HIGHLIGHTER_UNDERLINE_1);
                            this.Thickness = 1;
                        }
                        break;
                }

                if (prevVal == newVal)
                    return;

                this.Save();
                this.RaisePropertyChanged("BrushType");
            }
        }

        /// <summary>
        ///   cached property binding for the highlighter thickness
        /// </summary>
        public int Thickness
        {
            get { return (this.GetLineWidth());}
            set
            {
                // update the models' copy of the underlying data
                long brushId = -1;

                // A width is only stored for pen and underline ids. For brush or outline ids the
                // brush id is left unchanged, but the row is still saved and Thickness is still
                // raised.
                if (this.IsPenUnderlineHighlighter())
                {
                    // underlined or pen based pen thickness mapped to the specific size of the ID chosen/mapped to line width
                    if (!PenThicknessMappings.TryGetValue(value, out brushId))
                        brushId = HIGHLIGHTER_PEN_1;
                    // For example, value 3 gives 303, while value 5 is not in the table and falls
                    // back to 301, which has width 1.
                    this.SetBrushId(brushId);
                }
                else if (this.IsUnderlineHighlighter())
                {
                    // underlined or pen based pen thickness mapped to the specific size of the ID chosen/mapped to line width
                    if (!UnderlineThicknessMappings.TryGetValue(value, out brushId))
                        brushId = HIGHLIGHTER_UNDERLINE_1;
                    // For example, value 2 gives 202, and GetLineWidth then returns 2.
                    this.SetBrushId(brushId);
                }

                // save it for user
                this.SaveAsync(0).ContinueWith(t =>
                {
                    this.RaisePropertyChanged("Thickness");
                });
            }
        }

        //----[public methods]-------------------------------------------------

        #region IAnnotationHighlighter Interface Explicit Member Implementations
 
        // explicit conversion of otArray<otAnnotation> to IList<IAnnotation>
        IList<IAnnotation> IAnnotationHighlighter.GetAssociatedHighlights()
        {
            // Converts the element type from otAnnotation to IAnnotation. The inner call returns
            // null when nothing is found.
            return GetAssociatedHighlights().SafeToList<otAnnotation, IAnnotation>(false);
        }

        #endregion

        private void convHelper()
        {
        }

        /*
         * getters and setters for all fields.
         */

        internal virtual otString GetName()
        {
            // These accessors read and write the current row through the base class by column
            // name. None of them saves, so callers such as the property setters call Save or
            // SaveAsync afterwards.
            return (getStringAtColumnNamed(ANNOTATION_HIGHLIGHTER_NAME_COL_WCHAR));
        }

        internal virtual void SetName(otString Name)
        {
            putStringAtColumnNamed(ANNOTATION_HIGHLIGHTER_NAME_COL_WCHAR, Name);
        }

        internal virtual void SetName(String Name)
        {
            // Wraps the .NET string in an otString and delegates to the otString overload.
            otString tmp = otString.CreateString(Name);

            SetName(tmp);
            tmp = null;
        }

        internal virtual long GetRed()
        {
            // Color components are stored as int64 columns; GetColor narrows them to int when it
            // fills the cached color.
            return (getInt64AtColumnNamed(ANNOTATION_HIGHLIGHTER_RED_COL_WCHAR));
        }

        internal virtual void SetRed(long Red)
        {
            putInt64AtColumnNamed(ANNOTATION_HIGHLIGHTER_RED_COL_WCHAR, Red);
        }

        internal virtual long GetGreen()
        {
            return (getInt64AtColumnNamed(ANNOTATION_HIGHLIGHTER_GREEN_COL_WCHAR));
        }

        internal virtual void SetGreen(long Green)
        {
            putInt64AtColumnNamed(ANNOTATION_HIGHLIGHTER_GREEN_COL_WCHAR, Green);
        }

        internal virtual long GetBlue()
        {
            return (getInt64AtColumnNamed(ANNOTATION_HIGHLIGHTER_BLUE_COL_WCHAR));
        }

        internal virtual void SetBlue(long Blue)
        {
            putInt64AtColumnNamed(ANNOTATION_HIGHLIGHTER_BLUE_COL_WCHAR, Blue);
        }

        internal virtual long GetIntensity()
        {
            return (getInt64AtColumnNamed(ANNOTATION_HIGHLIGHTER_INTENSITY_COL_WCHAR));
        }

        internal virtual void SetIntensity (long Intensity)
        {
            putInt64AtColumnNamed(ANNOTATION_HIGHLIGHTER_INTENSITY_COL_WCHAR, Intensity);
        }

        internal virtual long GetBrushId()
        {
            // This is the uncached read; GetBrushId(bool) wraps it with the lock cache.
            return (getInt64AtColumnNamed(ANNOTATION_HIGHLIGHTER_BRUSH_ID_COL_WCHAR));
        }

        internal virtual void SetBrushId(long BrushId)
        {
            // Writes only the column and does not update mCachedBrushId. While locked, cached
            // readers keep the older id until SetLockedToCachedValues(true) runs again.
            putInt64AtColumnNamed(ANNOTATION_HIGHLIGHTER_BRUSH_ID_COL_WCHAR, BrushId);
        }

        internal virtual long GetUserSortIndex()
        {
            // Rows without a stored sort index read back the 99999 default set in TableModel().
            return (getInt64AtColumnNamed(ANNOTATION_HIGHLIGHTER_USER_SORT_INDEX_COL_WCHAR));
        }

        internal virtual void SetUserSortIndex(long UserSortIndex)
        {
            putInt64AtColumnNamed(ANNOTATION_HIGHLIGHTER_USER_SORT_INDEX_COL_WCHAR, UserSortIndex);
        }

        //----[constructors & destructor]--------------------------------------

        /// <summary>
        ///   constructor
        /// </summary>
        public otAnnotationHighlighter()
        {
            // The parameterless constructor sets no manager and does not touch the static table
            // model.
            mCachedColor = null;
            mCachedBrushImageName = null;
            mLockedToChachedValues = false;
            mCachedBrushId = -1;
            mCachedIntensity = -1;
        }
        /// <summary>
        ///   constructor
        ///   @param iuid
        /// </summary>
        public otAnnotationHighlighter(long iuid, otAnnotationManager manager)
            : base(iuid, TableName(), (manager != null) ? manager.GetManagedDataContext() : null)
        {
            // The base constructor receives the table name from TableName(), which builds the
            // static table model on first use, and receives a null context when manager is null.
            mManager = manager;
            mCachedColor = null;
            mCachedBrushImageName = null;
            mLockedToChachedValues = false;
            mCachedBrushId = -1;
            mCachedIntensity = -1;
        }

        //----[public methods]-------------------------------------------------

        /// <summary>
        ///   returns the table name for this class
        ///   @return otString table name for instances of this class
        /// </summary>
        public override otString GetTableName()
        {
            // Reads the static model directly, so it depends on TableModel() having run already,
            // for example through the manager-taking constructor's call to TableName().
            return (mTableModel.GetTableName());
        }

        public static otString TableName()
        {
            return (TableModel().GetTableName());
        }

        public static otTableModel TableModel()
        {
            // The model is built once and shared by all instances; later calls return the same
            // object.
            if (mTableModel == null)
            {
                mTableModel = new otTableModel(ANNOTATION_HIGHLIGHTER_TABLE_NAME_WCHAR);
                // 255 is the default for each color column, so a row with no stored color has RGB
                // 255, 255, 255.
                long lDefaultColor = 255;

                otTableModelAttribute lAttr = new otTableModelAttribute();
                
                lAttr.SetName(ANNOTATION_HIGHLIGHTER_NAME_COL_WCHAR);
                lAttr.SetType(otDataModel.MODEL_TYPE_STRING);
                lAttr.SetOptional(true);
                lAttr.SetUnique(false);
                mTableModel.AddAttribute(lAttr);
                lAttr =null;

                otTableModelAttribute lAttr1 = new otTableModelAttribute();
                
                lAttr1.SetName(ANNOTATION_HIGHLIGHTER_RED_COL_WCHAR);
                lAttr1.SetType(otDataModel.MODEL_TYPE_INT64);
                lAttr1.SetOptional(true);
                lAttr1.SetDefaultValue(lDefaultColor);
                lAttr1.SetUnique(false);
                mTableModel.AddAttribute(lAttr1);
                lAttr1 =null;

                otTableModelAttribute lAttr2 = new otTableModelAttribute();
                
                lAttr2.SetName(ANNOTATION_HIGHLIGHTER_GREEN_COL_WCHAR);
                lAttr2.SetType(otDataModel.MODEL_TYPE_INT64);
                lAttr2.SetOptional(true);
                lAttr2.SetDefaultValue(lDefaultColor);
                lAttr2.SetUnique(false);
                mTableModel.AddAttribute(lAttr2);
                lAttr2 =null;

                otTableModelAttribute lAttr3 = new otTableModelAttribute();
                
                lAttr3.SetName(ANNOTATION_HIGHLIGHTER_BLUE_COL_WCHAR);
                lAttr3.SetType(otDataModel.MODEL_TYPE_INT64);
                lAttr3.SetOptional(true);
                lAttr3.SetDefaultValue(lDefaultColor);
                lAttr3.SetUnique(false);
                mTableModel.AddAttribute(lAttr3);
                lAttr3 =null;

                otTableModelAttribute lAttr4 = new otTableModelAttribute();
                
                lAttr4.SetName(ANNOTATION_HIGHLIGHTER_INTENSITY_COL_WCHAR);
                lAttr4.SetType(otDataModel.MODEL_TYPE_INT64);
                lAttr4.SetOptional(true);
                // A row without a stored intensity reads back as 10.
                lAttr4.SetDefaultValue(10L);
                lAttr4.SetUnique(false);
                mTableModel.AddAttribute(lAttr4);
                lAttr4 =null;

                otTableModelAttribute lAttr5 = new otTableModelAttribute();
                
                lAttr5.SetName(ANNOTATION_HIGHLIGHTER_BRUSH_ID_COL_WCHAR);
                lAttr5.SetType(otDataModel.MODEL_TYPE_INT64);
                lAttr5.SetOptional(true);
                // The default brush id 1 is HIGHLIGHTER_BRUSH_1, which BrushType reports as Brush.
                lAttr5.SetDefaultValue(1L);
                lAttr5.SetUnique(false);
                mTableModel.AddAttribute(lAttr5);
                lAttr5 =null;

                otTableModelAttribute lAttr6 = new otTableModelAttribute();
                
                lAttr6.SetName(ANNOTATION_HIGHLIGHTER_USER_SORT_INDEX_COL_WCHAR);
                lAttr6.SetType(otDataModel.MODEL_TYPE_INT64);
                lAttr6.SetOptional(true);
                lAttr6.SetDefaultValue(99999L);
                lAttr6.SetUnique(false);
                mTableModel.AddAttribute(lAttr6);
                lAttr6 =null;
            }
            return (mTableModel);
        }

        /// <summary>
        ///   get lock to cached values
        ///   @return bool lock to cached values
        /// </summary>
        public virtual bool IsLockedToCachedValues()
        {
            return mLockedToChachedValues;
        }

        /// <summary>
        ///   set lock to cached values
        ///   @param bool lock to cached values
        /// </summary>
        public virtual void SetLockedToCachedValues(bool locked)
        {
            // Locking first clears the flag and empties the brush id and intensity caches.
            // GetColor and GetBrushImageName below then refresh from the row instead of returning
            // cached values.
            if (locked)
            {
                mLockedToChachedValues = false;
                mCachedBrushId = -1;
                mCachedIntensity = -1;
                // These calls are made for their side effects. GetColor reloads the RGB into
                // mCachedColor, and GetBrushImageName reloads the image name and refills
                // mCachedBrushId through GetBrushId(false). The intensity cache stays -1 until the
                // first cached read.
                var col = this.GetColor();
                var imn = this.GetBrushImageName();
            }
            // Unlocking only clears the flag; the caches are kept but ignored until the next lock.
            mLockedToChachedValues = locked;
        }

        /// <summary>
        ///   get brush ID with locked cache option
        ///   @param cached lock cached value option
        ///   @return long cached brush ID value
        /// </summary>
        public virtual long GetBrushId(bool cached)
        {
            // With cached false the column is re-read and the cache overwritten, so an uncached
            // read also refreshes what later cached reads return.
            if (!cached || mCachedBrushId < 0)
                mCachedBrushId = GetBrushId();
            return mCachedBrushId;
        }

        /// <summary>
        ///   get intensity with locked cache option
        ///   @param cached lock cached value option
        ///   @return long cached intensity value
        /// </summary>
        public virtual long GetIntensity(Boolean cached)
        {
            // Same pattern as GetBrushId(bool): uncached reads refresh the cache, and cached reads
            // reload only while it holds -1.
            if (!cached || mCachedIntensity < 0)
                mCachedIntensity = this.GetIntensity();
            return mCachedIntensity;
        }

        /// <summary>
        ///   is this a brush highlighter?
        ///   @return bool flag determining brush highlight status
        /// </summary>
        public virtual bool IsBrushHighlighter()
        {
            // The literals 1–4 are the four HIGHLIGHTER_BRUSH ids.
            var brushId = GetBrushId(mLockedToChachedValues);

            return (brushId == 1 || brushId == 2 || brushId == 3 || brushId == 4);
        }

        /// <summary>
        ///   is this a variable alpha highlighter?
        ///   @return bool flag determining variable alpha highlight status
        /// </summary>
        public virtual bool IsVariableAlpha()
        {
            var brushId = this.GetBrushId(mLockedToChachedValues);
            // Only brush 1 and the two thinnest pens, 301 and 302, count as variable alpha.
            return (brushId == 1 || brushId == 301 || brushId == 302);
        }

        /// <summary>
        ///   is this a variable intensity start and end highlighter?
        ///   @return bool flag determining variable intensity start and  end highlight status
        /// </summary>
        public virtual bool IsVariableStartAndEnd()
        {
            var brushId = this.GetBrushId(mLockedToChachedValues);
            // Only brushes 1 and 2 qualify; no pen, outline or underline id does.
            return (brushId == 1 || brushId == 2);
        }

        /// <summary>
        ///   is this an outline highlighter?
        ///   @return bool flag determining outline highlight status
        /// </summary>
        public virtual bool IsOutlineHighlighter()
        {
            var brushId = this.GetBrushId(mLockedToChachedValues);
            return (brushId == HIGHLIGHTER_OUTLINE_1 || brushId == HIGHLIGHTER_OUTLINE_2 || brushId == HIGHLIGHTER_OUTLINE_3 || brushId == HIGHLIGHTER_OUTLINE_4);
        }

        /// <summary>
        ///   is this an underline highlighter?
        ///   @return bool flag determining underline highlight status
        /// </summary>
        public virtual bool IsUnderlineHighlighter()
        {
            var brushId = this.GetBrushId(mLockedToChachedValues);
            return (brushId == HIGHLIGHTER_UNDERLINE_1 || brushId == HIGHLIGHTER_UNDERLINE_2 || brushId == HIGHLIGHTER_UNDERLINE_3 || brushId == HIGHLIGHTER_UNDERLINE_4);
        }

        /// <summary>
        ///   is this a pen highlighter?
        ///   @return bool flag determining pen highlight status
        /// </summary>
        public virtual bool IsPenUnderlineHighlighter()
        {
            var brushId = this.GetBrushId(mLockedToChachedValues);
            return (brushId == HIGHLIGHTER_PEN_1 || brushId == HIGHLIGHTER_PEN_2 || brushId == HIGHLIGHTER_PEN_3 || brushId == HIGHLIGHTER_PEN_4);
        }

        /// <summary>
        ///   get line width
        ///   @return int brush line width
        /// </summary>
        public virtual int GetLineWidth()
        {
            var brushId = this.GetBrushId(mLockedToChachedValues);
            // For example, 203 matches HIGHLIGHTER_UNDERLINE_3 and returns 3. Brush ids 1–4 and
            // unknown ids fall to the default width 1.
            switch (brushId)
            {
                case HIGHLIGHTER_OUTLINE_1:
                case HIGHLIGHTER_UNDERLINE_1:
                case HIGHLIGHTER_PEN_1:
                    return (1);
                case HIGHLIGHTER_OUTLINE_2:
                case HIGHLIGHTER_UNDERLINE_2:
                case HIGHLIGHTER_PEN_2:
                    return (2);
                case HIGHLIGHTER_OUTLINE_3:
                case HIGHLIGHTER_UNDERLINE_3:
                case HIGHLIGHTER_PEN_3:
                    return (3);
                case HIGHLIGHTER_OUTLINE_4:
                case HIGHLIGHTER_UNDERLINE_4:
                case HIGHLIGHTER_PEN_4:
                    return (4);
                default:
                    return (1);
            }
        }

        /// <summary>
        ///   sets the brush  primary color
        ///   @param color color
        /// </summary>
        public virtual void SetColor(otColor color)
        {
            if (color != null)
            {
                SetRed(color.GetR());
                SetGreen(color.GetG());
                SetBlue(color.GetB());
            }
        }

        /// <summary>
        ///   gets the brush  primary color
        ///   @return otColor color
        /// </summary>
        public virtual otColor GetColor()
        {
            // One otColor instance is created lazily and returned on every call, so callers share
            // the cached object and can alter it.
            if (mCachedColor == null)
                mCachedColor = new otColor();

            // When locked, the cached color is kept unless its alpha is below 255. Each refresh
            // sets alpha to 255, so after one refresh a locked instance stops re-reading the RGB
            // columns.
            if (!mLockedToChachedValues || mCachedColor.GetAlpha() < 255)
            {
                mCachedColor.SetRGB((int) (GetRed()), (int) (GetGreen()), (int) (GetBlue()));
                mCachedColor.SetAlpha(255); // default alpha value
            }
            return mCachedColor;
        }

        /// <summary>
        ///   get the brush image
        ///   @return otString image name of the brush
        /// </summary>
        public virtual otMutableString GetBrushImageName()
        {
            if (mCachedBrushImageName == null)
                mCachedBrushImageName = otMutableString.CreateMutableString();

            // An empty name forces a recompute even when locked. Outline and underline ids map to
            // no image, so for them the lookup runs on every call.
            if (!mLockedToChachedValues || mCachedBrushImageName.Length() == 0)
            {
                mCachedBrushImageName.Clear();
                var brushId = GetBrushId(mLockedToChachedValues);

                // Pens 301 and 302 share the first brush's image, while pens 303 and 304 share the
                // circle brush image.
                if (brushId == HIGHLIGHTER_BRUSH_1 || brushId == HIGHLIGHTER_PEN_1 || brushId == HIGHLIGHTER_PEN_2)
                    mCachedBrushImageName.Strcpy("highlight_1.png");
                else if (brushId == HIGHLIGHTER_BRUSH_2)
                    mCachedBrushImageName.Strcpy("angle_brush.png");
                else if (brushId == HIGHLIGHTER_BRUSH_3 || brushId == HIGHLIGHTER_PEN_3 || brushId == HIGHLIGHTER_PEN_4)
                    mCachedBrushImageName.Strcpy("circle_brush.png");
                else if (brushId == HIGHLIGHTER_BRUSH_4)
                    mCachedBrushImageName.Strcpy("square_highlight_brush.png");
            }
            return mCachedBrushImageName;
        }

        /// <summary>
        ///   Retrieve all annotations having the given highlighter, if any.
        ///   @return otArray array of highlights mapping to this highlighter, or null if there are none
        /// </summary>
        public virtual otArray<otAnnotation> GetAssociatedHighlights()
        {
            // Returns null when there is no manager, no context or no matching row. A non-null
            // result can still be empty if every returned id was null or failed to load.
            otArray<otAnnotation> result = null;

            if (mManager != null)
            {
                //
                // Build fetch request from highlighter OID to annotation highlighter mapping table
                //

                otFetchRequest fetch = new otFetchRequest();
                fetch.SetTableName(otAnnotation.TableName());
                otMutableString clause = otMutableString.CreateMutableString();
                // The predicate compares the annotation table's highlighter mapping column against
                // a bound parameter holding this highlighter's object id, rather than splicing the
                // id into the clause text.
                clause.Append((string)otAnnotation.GetHighlighterMappingColumnName(), -1);
                clause.Append(" = ?", -1);
                otSQLArgs args = new otSQLArgs();
                args.AddInt64(this.GetObjectId());
                otFetchPredicate pred = new otFetchPredicate(clause, args);
                fetch.SetPredicate(pred);

                //
                // Perform fetch request to obtain a list of OIDs
                // Convert each OID to a managed annotation and return those in a list
                //

                otManagedDataContext cxt = mManager.GetManagedDataContext();

                otAnnotationManager mgr = mManager;

                if (cxt != null && mgr != null)
                {
                    // The fetch yields only annotation ids; the annotation objects are built from
                    // them one at a time below.
                    otArray<otInt64> resultIIDs = cxt.PerformFetchRequest(fetch);

                    if (resultIIDs != null && resultIIDs.Length() > 0)
                    {
                        otMutableArray<otAnnotation> list = new otMutableArray<otAnnotation>();

                        for (int i = 0, n = resultIIDs.Length(); i < n; i++)
                        {
                            otInt64 iid = resultIIDs.GetAt(i);

                            if (iid != null)
                            {
                                // The manager turns each id back into a managed annotation. Null
                                // ids, and ids the manager returns no annotation for, are skipped,
                                // so the list may be shorter than the fetch.
                                otAnnotation annot = mgr.CreateExistingManagedAnnotationHavingId(iid.GetValue());

                                if (annot != null)
                                    list.Append(annot);
                                annot = null;
                            }
                        }

                        result = list;
                    }
                }
            }
            return result;
        }

        #region IJsonSerializable Interface

        public virtual IJsonValue ToJsonValue()
        {
            // Serializes id, RGB, intensity, line width and a type string. Color and width follow
            // the lock as GetColor and GetLineWidth do, while intensity is read uncached from the
            // column and narrowed to int.
            var json = otJsonUtility.CreateObject();
            json.AddInt64("id", this.GetObjectId());

            var color = this.GetColor();
            json.AddInt("r", color.GetR());
            json.AddInt("g", color.GetG());
            json.AddInt("b", color.GetB());

            json.AddInt("intensity", (int)this.GetIntensity());

            // For example, brush id 302 yields lineWidth 2 and type PEN, while id 102 yields
            // lineWidth 2 and type BRUSH.
            json.AddInt("lineWidth", this.GetLineWidth());

            string type = null;
            if (this.IsPenUnderlineHighlighter())
                type = "PEN";
            else if (this.IsUnderlineHighlighter())
                type = "UNDERLINE";
            else
                type = "BRUSH";
            json.AddString("type", type);

            return json;
        }

        #endregion
    }
}
