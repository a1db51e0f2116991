/*
 * Shows the cross references of one entity. SetEntity stores the entity and takes the title from
 * it, and the icon becomes a fixed cross-references image. GetCrossReferenceLocations asks the
 * entity for its groups of verse locations. The async variant runs that query with Task.Run and
 * filters the result. Saving and restoring tab data both go through the entity and its identifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using core.talleVia.types;
using core.talleVia.image;
using core.talleVia.prideDexs;
using core.talleVia.util;

using core.pelteTo.entity;
using core.pelteTo.location;
using System.Threading.Tasks;

namespace core.pelteTo.displayable
{
	class RCCrossReferencesLink : RCDisplayable, IRCCrossReferencesLink
    {
        protected RCEntity mEntity;
		
		public Task<IList<IRCCrossReferencesGroup>> GetCrossReferenceLocationsAsync()
		{
			// A group is kept if it has at least one cross reference, or if its title does not
			// start with "See ". An empty group whose title does start with "See " is dropped.
			return Task.Run<IList<IRCCrossReferencesGroup>>(()=> GetCrossReferenceLocations()
                .Where(cfg => cfg.CrossReferences.Count > 0 || !cfg.Title.StartsWith("See "))
                .OfType<IRCCrossReferencesGroup>()
                .ToList());
		}
		
        IRCEntity IRCCrossReferencesLink.GetEntity()
		{
            return GetEntity();
        }
        
		public IRCEntity Entity { get { return GetEntity(); } }
		
		public RCCrossReferencesLink()
		{
			mEntity = null;
		}
	
		public RCCrossReferencesLink(RCEntity entity)
		{
			mEntity = null;
			SetEntity(entity);
		}
	
		public virtual RCEntity GetEntity()
		{
			return mEntity;
		}
	
		public virtual void SetEntity(RCEntity entity)
		{
			// Setting the same entity again does nothing. Setting null leaves the previous title
			// and icon as they were.
			if (mEntity != entity)
			{
				mEntity = null;
				mEntity = entity;
		
				if (entity != null)
				{
					otMutableString		str = otMutableString.CreateMutableString();
		
					str.Append((string)entity.GetTitle());
					SetTitle(str.ToPlatformString());
					str = null;
		
					str = otMutableString.CreateMutableString();
					str.Append("cross_references_icon.png");
					mIcon = otImage.GetNamedImage(str);
					str = null;
				}
			}
		}

        public override otImage GetIcon()
        {
            // Before an entity is set, mIcon is null and the base icon is used.
            if (mIcon == null)
                return base.GetIcon();

            return mIcon;
        }

        public virtual otArray<RCCrossReferencesGroup> GetCrossReferenceLocations()
        {
            if (mEntity != null)
            {
                return mEntity.GetVerseLocationsForEntity();
            }

            return null;
        }

        public override otMutableString GetDataStringForContentTab()
        {
            return mEntity.GetDataStringForContentTab();
        }

        public override void InitFromDataDictionary(otDictionary dict)
        {
            // Only the "entityId" key is read, and the base displayable fields are not restored.
            // If the key is absent, the link keeps its current entity.
            IString entityId = dict.GetValueForKey("entityId") as IString;

            if (entityId != null)
            {
                RCEntity entity = RCEntity.EntityForIdentifier(entityId.ToPlatformString());
                SetEntity(entity);
            }
        }
	}
}
