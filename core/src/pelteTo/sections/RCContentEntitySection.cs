/*
 * Section whose content is one entity type. The constructor sets the entity section type and saves
 * at once. The type's integer id is then stored in, and read back from, the section's content-type
 * column through the managed data context.
 */
using core.otData.managedData;
using core.pelteTo.entity;
using core.talleVia.prideDexs;
using core.talleVia.types;

namespace core.pelteTo.sections
{
    internal class RCContentEntitySection : RCContentSection
    {
        RCEntityType mType;

        public RCContentEntitySection(long iuid, RCUserSectionDataManager manager) : base(iuid, manager)
        {
            SetSectionType(CONTENT_SECTION_ENTITY_TYPE);
            Save();
        }

        /// <summary>
        /// The title is set before the store step and only for ids 1, 2, 4 and 5; any other id
        /// leaves the title unchanged but is still stored. Returns false when there is no manager
        /// or context.
        /// </summary>
        public virtual bool SetEntityTypeForSection(RCEntityType type)
        {
            if (type.GetIntIdentifier() == 1)
            {
                SetTitle("People");
            }
            else if (type.GetIntIdentifier() == 2)
            {
                SetTitle("Places");
            }
            else if (type.GetIntIdentifier() == 5)
            {
                SetTitle("Topics");
            }
            else if (type.GetIntIdentifier() == 4)
            {
                SetTitle("Events");
            }

            bool retVal = false;
            if (mManager != null)
            {
                otManagedDataContext context = mManager.GetManagedDataContext();
                if (context != null)
                {
                    retVal = context.PutInt64ForManagedDataAtColumnNamed(this, SECTION_CONTENT_TYPE_COL_WCHAR, type.GetIntIdentifier());
                }
            }
            return retVal;
        }

        /// <summary>
        /// With no manager or context the id stays 0, so RCEntityType.TypeForIdentifier(0) decides
        /// the result. The long is narrowed to int before lookup.
        /// </summary>
        public virtual RCEntityType GetEntityTypeForSection()
        {
            long retVal = 0;
            if (mManager != null)
            {
                otManagedDataContext context = mManager.GetManagedDataContext();
                if (context != null)
                {
                    retVal = context.GetInt64ForManagedDataAtColumnNamed(this, SECTION_CONTENT_TYPE_COL_WCHAR);
                }
            }

            return RCEntityType.TypeForIdentifier((int)retVal);
        }
    }
}
