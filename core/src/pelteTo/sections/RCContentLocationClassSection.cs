/*
 * Section of the location type that keeps its content classes as associated RCContentSectionClass
 * rows. The constructor sets the type and saves immediately. GetContentClasses loads the classes
 * once into mSectionClasses, and the list is reused until InvalidateAllCaches clears it.
 */
using System.Linq;
using core.talleVia.types;
using core.talleVia.util;
using core.otData.managedData;
using core.pelteTo.location;
using core.talleVia.prideDexs;

namespace core.pelteTo.sections
{
    internal class RCContentLocationClassSection : RCContentSection
    {
        /// <summary>
        /// Cached location classes; null means not loaded yet.
        /// </summary>
        private otMutableArray<otObject> mSectionClasses;

        public RCContentLocationClassSection(long iuid, RCUserSectionDataManager manager) : base(iuid, manager)
        {
            SetSectionType(CONTENT_SECTION_LOCATION_TYPE);
            Save();

            mSectionClasses = null;
        }

        /// <summary>
        /// Same save-then-associate steps as in the book category section. The cache is left as it
        /// is, so a list already loaded does not show the new class until InvalidateAllCaches runs.
        /// </summary>
        public virtual bool AddContentClass(RCContentLocationClass contentClass)
        {
            bool retVal = false;

            if (mManager != null)
            {
                RCContentSectionClass addSectionClass = mManager.CreateNewSectionClass();
                addSectionClass.SetClassId(contentClass.GetIntIdentifier());
                addSectionClass.Save();
                otManagedDataContext context = mManager.GetManagedDataContext();
                if (context != null)
                {
                    retVal = context.AssociateManagedDataWithManagedData(this, addSectionClass);
                }
                addSectionClass = null;
            }

            return retVal;
        }

        public virtual otArray<otObject> GetContentClasses()
        {
            // With no manager the cache stays null and null is returned; the load is tried again
            // on the next call.
            if (mSectionClasses == null)
            {
                if (mManager != null)
                {
                    otArray<otObject> classes = mManager.GetSectionClassesForContentSection(this);
                    mSectionClasses = new otMutableArray<otObject>();

                    for (int i = 0, size = classes.Length(); i < size; i++)
                    {
                        RCContentSectionClass temp = (RCContentSectionClass)classes.GetAt(i);
                        mSectionClasses.Append((otObject)temp.GetLocationClass());
                    }
                }
            }

            return mSectionClasses;
        }

        /// <summary>
        /// Dropping the cache forces the next GetContentClasses call to query the manager again;
        /// then the base caches are cleared.
        /// </summary>
        public override void InvalidateAllCaches()
        {
            mSectionClasses = null;
            mSectionClasses = null;
            base.InvalidateAllCaches();
        }
    }
}
