/*
 * Section that records book classes as RCContentSectionClass rows associated with itself, and
 * reads them back as location class objects.
 */
using System.Linq;
using core.talleVia.types;
using core.talleVia.util;
using core.otData.managedData;
using core.pelteTo.location;
using core.talleVia.prideDexs;

namespace core.pelteTo.sections
{
    internal class RCContentBookCategorySection : RCContentSection
    {
        public RCContentBookCategorySection(long iuid, RCUserSectionDataManager manager) : base(iuid, manager)
        {
        }

        /// <summary>
        /// Creates and saves a class row holding the type's integer id, then links it to this
        /// section. Returns true only when a manager and context exist and the association
        /// succeeds; the class row is still saved when the context is null.
        /// </summary>
        public virtual bool AddBookClass(core.pelteTo.location.RCContentLocationClass type)
        {
            bool retVal = false;

            if (mManager != null)
            {
                RCContentSectionClass addSectionClass = mManager.CreateNewSectionClass();
                addSectionClass.SetClassId(type.GetIntIdentifier());
                addSectionClass.Save();
                otManagedDataContext context = mManager.GetManagedDataContext();
                if (context != null)
                {
                    retVal = context.AssociateManagedDataWithManagedData((otManagedData)this, (otManagedData)addSectionClass);
                }
                addSectionClass = null;
            }

            return retVal;
        }

        /// <summary>
        /// Builds a fresh array on every call, with one location class for each section class the
        /// manager returns, in the manager's order; nothing is cached.
        /// </summary>
        public virtual otArray<otObject> GetBookClasses()
        {
                    otArray<otObject> classes = mManager.GetSectionClassesForContentSection(this);
                    otMutableArray<otObject> retVal = new otMutableArray<otObject>();

                    for (int i = 0, size = classes.Length(); i < size; i++)
                    {
                        RCContentSectionClass temp = (RCContentSectionClass)classes.GetAt(i);
                        retVal.Append((otObject)temp.GetLocationClass());
                    }

                    return retVal;
        }
    }
}
