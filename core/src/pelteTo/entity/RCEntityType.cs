/*
 * Maps the int ids 0 to 5 to the names "unknown", "person", "place", "thing", "event" and "topic",
 * and back again. TypeForIdentifier shares one instance per int id through a static list that
 * grows as it is used. ClearCache empties that list, so later lookups build new instances with the
 * localized strings of that moment.
 */
using System;
using System.Linq;
using core.talleVia.prideDexs;
using core.talleVia.util;
using core.talleVia.types;
using core.talleVia.image;

using core.melreTor;

namespace core.pelteTo.entity
{
	/// <summary>
	/// Describes one kind of zaldazo entity; the int id is the key, and the char id,
	/// localized titles and icon are all derived from it when constructed.
	/// </summary>
	class RCEntityType : otObject
	{
		protected int mIntIdentifier;
		protected otMutableString mIdentifier;
		protected otMutableString mTitle;
		protected otMutableString mPluralTitle;
		protected otImage mIcon;
	
		internal const int RCEntityTypeUnknown = 0;
		internal const int RCEntityTypePerson = 1;
		internal const int RCEntityTypePlace = 2;
		internal const int RCEntityTypeThing = 3;
		internal const int RCEntityTypeEvent = 4;
		internal const int RCEntityTypeTopic = 5;
	
		/// <summary>
		/// Filled only by TypeForIdentifier. It is searched linearly, and it has no locking.
		/// </summary>
		internal static otMutableArray<otObject> types;

		public static void ClearCache()
		{
			if (types != null)
			{
				types.Clear();
			}
		}
	
		public static int EntityTypeIntIdFromCharId(string identifier)
		{
			int				returnVal = RCEntityTypeUnknown;
			otMutableString	id = otMutableString.CreateMutableString(identifier);
		
			// Only these five names are recognized. Any other text, or text that matches none of
			// them, gives RCEntityTypeUnknown (0).
			if (id.Equals("person", true))
			{
				returnVal = RCEntityTypePerson;
			}
			else if (id.Equals("place", true))
			{
				returnVal = RCEntityTypePlace;
			}
			else if (id.Equals("thing", true))
			{
				returnVal = RCEntityTypeThing;
			}
			else if (id.Equals("topic", true))
			{
				returnVal = RCEntityTypeTopic;
			}
			else if (id.Equals("event", true))
			{
				returnVal = RCEntityTypeEvent;
			}	
		
			id = null;
		
			return (returnVal);
		}
		
		public static string EntityTypeCharIdFromIntId(int identifier)
		{
			switch (identifier) 
			{
				case RCEntityTypeEvent:
					return ("event");
				case RCEntityTypePerson:
					return ("person");
				case RCEntityTypePlace:
					return ("place");
				case RCEntityTypeThing:
					return ("thing");
				case RCEntityTypeTopic:
					return ("topic");
			}
		
			// Any id outside 1 to 5, including 0, gives "unknown".
			return ("unknown");
		}

		public static RCEntityType TypeForIdentifier(int identifier)
		{
			RCEntityType	type;
			int				i, count;
	
			if (types == null)
			{
				types = new otMutableArray<otObject>();
			}
	
			count = types.Length();
			for (i = 0; i < count; i++)
			{
				type = (RCEntityType)types.GetAt(i);

				if (type.GetIntIdentifier() == identifier)
				{
					return (type);
				}
			}
	
			// On a miss, a new type is built and cached, so repeated lookups of the same id return
			// the same instance until ClearCache is called. An unrecognized id is cached too, as
			// an unknown type.
			type = new RCEntityType(identifier);
			types.Append(type);
	
			return (type);
		}

		public RCEntityType(string identifier)
		{
			InitFromIntId(EntityTypeIntIdFromCharId(identifier));
		}

		public RCEntityType(int identifier)
		{
			InitFromIntId(identifier);
		}
	
		protected virtual void InitFromIntId(int typeId)
		{
			mIdentifier = otMutableString.CreateMutableString(EntityTypeCharIdFromIntId(typeId));
			mIntIdentifier = typeId;
		
			mTitle = otMutableString.CreateMutableString();
			mPluralTitle = otMutableString.CreateMutableString();
	
			// Unknown ids fall through every branch and keep empty titles and a null icon. Thing
			// and topic share topic_icon.png.
			if (mIntIdentifier == RCEntityTypePerson)
			{
				mTitle.Strcpy(IoC.Get<ILocalization>().Localize("rg_person"));
				mPluralTitle.Strcpy(IoC.Get<ILocalization>().Localize("rg_people"));

				otMutableString pngTitle = otMutableString.CreateMutableString();
				pngTitle.Append("people_icon.png", -1);

				mIcon = otImage.GetNamedImage(pngTitle);
				pngTitle = null;
			}
			else if (mIntIdentifier == RCEntityTypePlace)
			{
				mTitle.Strcpy(IoC.Get<ILocalization>().Localize("rg_place"));
				mPluralTitle.Strcpy(IoC.Get<ILocalization>().Localize("rg_places"));
	
				otMutableString pngTitle = otMutableString.CreateMutableString();
				pngTitle.Append("places_icon.png", -1);
				mIcon = otImage.GetNamedImage(pngTitle);
				pngTitle = null;
			}
			else if (mIntIdentifier == RCEntityTypeThing)
			{
				mTitle.Strcpy(IoC.Get<ILocalization>().Localize("rg_thing"));
				mPluralTitle.Strcpy(IoC.Get<ILocalization>().Localize("rg_things"));

				otMutableString pngTitle = otMutableString.CreateMutableString();
				pngTitle.Append("topic_icon.png", -1);
				mIcon = otImage.GetNamedImage(pngTitle);
				pngTitle = null;
			}
			else if (mIntIdentifier == RCEntityTypeTopic)
			{
				mTitle.Strcpy(IoC.Get<ILocalization>().Localize("rg_topic"));
				mPluralTitle.Strcpy(IoC.Get<ILocalization>().Localize("rg_topics"));
				
				otMutableString pngTitle = otMutableString.CreateMutableString();
				pngTitle.Append("topic_icon.png", -1);
				mIcon = otImage.GetNamedImage(pngTitle);
				pngTitle = null;
			}
			else if (mIntIdentifier == RCEntityTypeEvent)
			{
				mTitle.Strcpy(IoC.Get<ILocalization>().Localize("rg_event"));
				mPluralTitle.Strcpy(IoC.Get<ILocalization>().Localize("rg_events"));
				mIcon = otImage.GetNamedImage(otMutableString.StringWithWChars("time.png"));
			}
		}
		
		public virtual otMutableString GetCharIdentifier()		{ return mIdentifier; }
		public virtual int GetIntIdentifier()					{ return mIntIdentifier; }
	
		public virtual otMutableString GetTitle()				{ return mTitle; }
		public virtual otMutableString GetPluralTitle()			{ return mPluralTitle; }
	
		public virtual otImage GetIcon()						{ return mIcon; }
	}
}
