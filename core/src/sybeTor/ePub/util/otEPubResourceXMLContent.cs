/*
 * Reads an ePub's package data directly from its XML. The container file names the OPF path, and
 * the constructor parses that OPF once into the metadata element, the manifest (a dictionary keyed
 * by item id plus a list in document order), the spine items and the guide items. Metadata getters
 * query the kept metadata element on every call, matching its direct children by qualified tag
 * name or by a meta element's property. When the container or the OPF can't be read, the
 * collections stay empty, the metadata element stays null and the metadata getters return their
 * null or zero defaults. The product id is parsed before the manifest because each manifest and
 * guide item is built with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using core.talleVia.file;
using core.talleVia.prideDexs;
using core.talleVia.storage;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.xml.dom2;
using core.talleVia.xml.sax2.nodes;

namespace core.sybeTor.ePub.util
{
	/// <summary>
	/// Package data read straight from the ePub's XML: META-INF/container.xml names the OPF file,
	/// whose metadata, manifest, spine and guide are parsed once. It is the fallback of
	/// otEPubResourceSqlContent for books (such as a source ePub) that carry no OPF database.
	/// Metadata is read as the builder writes it: dc:* elements, dc:identifier with scheme
	/// "ot_productid" ("urn:ot_productid:N"), otdc:* elements and meta refines="#sybeTorID"
	/// property="ot:*".
	/// </summary>
	internal class otEPubResourceXMLContent : otObject
	{
		private const string CONTAINER_PATH = "META-INF/container.xml";
		private const string PRODUCT_ID_PREFIX = "urn:ot_productid:";

		protected otEPubResource mEPub;
		protected otString mRootOpfPath;
		protected otXmlElement mMetadata;
		protected otDictionary mManifest;
		protected otMutableArray<otEPubManifestItem> mManifestItems;
		protected otMutableArray<otEPubSpineItem> mSpineItems;
		protected otMutableArray<otObject> mGuideItems;
		protected otString mTocItemId;
		protected long mProductId;

		public otEPubResourceXMLContent(otEPubResource ePub)
		{
			mEPub = ePub;
			mRootOpfPath = ParseContainerXMLForOPFPath(ePub);
			mManifest = new otDictionary();
			mManifestItems = new otMutableArray<otEPubManifestItem>();
			mSpineItems = new otMutableArray<otEPubSpineItem>();
			mGuideItems = new otMutableArray<otObject>();
			// The OPF read is skipped when the container gives no path; either way, a missing tree
			// returns early with empty collections, a null TOC id and product id 0.
			otDomTree opf = mRootOpfPath == null ? null : ReadXml(ePub, mRootOpfPath);
			if (opf == null || opf.GetRootElement() == null)
			{
				return;
			}
			otXmlElement package = opf.GetRootElement();
			mMetadata = Child(package, "metadata");
			// Parsed before the manifest because each manifest item takes the product id.
			mProductId = ParseProductId();

			otXmlElement manifest = Child(package, "manifest");
			if (manifest != null)
			{
				foreach (otXmlElement item in Children(manifest, otEPubManifestItem.TAG_NAME))
				{
					otEPubManifestItem manifestItem = new otEPubManifestItem(item.GetAttributes(), mProductId);
					// The dictionary is keyed by id, so a later item with the same id replaces the
					// earlier one there while both stay in the list.
					mManifest.SetValueForKey(manifestItem.GetID(), manifestItem);
					mManifestItems.Append(manifestItem);
				}
			}

			otXmlElement spine = Child(package, "spine");
			if (spine != null)
			{
				mTocItemId = Attr(spine, "toc");
				foreach (otXmlElement itemRef in Children(spine, "itemref"))
				{
					// An itemref without a spineid attribute belongs to the "main" spine.
					mSpineItems.Append(new otEPubSpineItem(Attr(itemRef, "spineid") ?? (otString)"main", Attr(itemRef, "idref")));
				}
			}

			otXmlElement guide = Child(package, "guide");
			if (guide != null)
			{
				foreach (otXmlElement reference in Children(guide, "reference"))
				{
					// As stored by the builder: the title in the id field, the type in the media type.
					mGuideItems.Append(new otEPubManifestItem(Attr(reference, "title") ?? (otString)"", Attr(reference, "href"), Attr(reference, "type"), mProductId));
				}
			}
		}

		/// <summary>
		/// The full-path of the first rootfile in META-INF/container.xml; null when there is none.
		/// </summary>
		public static otString ParseContainerXMLForOPFPath(otEPubResource ePub)
		{
			otDomTree container = ReadXml(ePub, CONTAINER_PATH);
			if (container == null || container.GetRootElement() == null)
			{
				return null;
			}
			// The search is depth-first in document order over all descendants, so the rootfile
			// need not be a direct child; rootfiles without a full-path attribute are skipped.
			otXmlElement rootFile = Descendants(container.GetRootElement()).FirstOrDefault(e => e.IsTagNamed("rootfile") && e.GetAttr("full-path") != null);
			return rootFile == null ? null : otString.CreateString(rootFile.GetAttr("full-path"));
		}

		protected static otDomTree ReadXml(otEPubResource ePub, otString path)
		{
			// Returns null when the ePub has no file at the path; otherwise the file is opened
			// read-only, parsed into a DOM and closed before the tree is returned.
			IStorageFile file = ePub.GetFileAtPath(path);
			if (file == null)
			{
				return null;
			}
			otFile fp = otFile.CreateInstance();
			fp.SetFileReference(file);
			fp.Open(otFile.RDONLY);
			otDomTree tree = otDomParser.CreateDOMFromStream(fp);
			fp.Close();
			return tree;
		}

		private static IEnumerable<otXmlElement> Elements(otXmlElement parent)
		{
			// Yields only element children, skipping text and other nodes, and is lazy, so
			// children are read only as the caller enumerates them.
			otArray<otXmlNode> children = parent.GetChildren();
			for (int i = 0; i < children.Length(); i++)
			{
				otXmlElement child = children.GetAt(i) as otXmlElement;
				if (child != null)
				{
					yield return child;
				}
			}
		}

		private static IEnumerable<otXmlElement> Descendants(otXmlElement parent)
		{
			// Pre-order depth-first: each element is yielded before its own descendants, so the
			// order is a, then a's subtree, then a's next sibling.
			foreach (otXmlElement child in Elements(parent))
			{
				yield return child;
				foreach (otXmlElement descendant in Descendants(child))
				{
					yield return descendant;
				}
			}
		}

		private static otXmlElement Child(otXmlElement parent, string name)
		{
			// Gives the first matching element child, or null for a null parent or when nothing
			// matches.
			return parent == null ? null : Elements(parent).FirstOrDefault(e => e.IsTagNamed(name));
		}

		private static IEnumerable<otXmlElement> Children(otXmlElement parent, string name)
		{
			return Elements(parent).Where(e => e.IsTagNamed(name));
		}

		private static otString Attr(otXmlElement element, string name)
		{
			// A missing attribute gives null, which lets callers use ?? for defaults.
			string value = element.GetAttr(name);
			return value == null ? null : otString.CreateString(value);
		}

		/// <summary>
		/// Metadata elements with the given qualified name (e.g. "dc:title"); "ot:x" also matches
		/// meta elements whose property is "ot:x".
		/// </summary>
		protected virtual string[] MetadataValues(string qualifiedName)
		{
			// With no metadata element every lookup sees an empty list, so the string and array
			// getters give null and the numeric getters give their defaults.
			if (mMetadata == null)
			{
				return new string[0];
			}
			// Only direct children of metadata are searched; the tag name is matched through
			// IsTagNamed, the property comparison ignores case, and each value is trimmed.
			return Elements(mMetadata).Where(e => e.IsTagNamed(qualifiedName)
				|| (e.IsTagNamed("meta") && string.Equals(e.GetAttr("property"), qualifiedName, StringComparison.OrdinalIgnoreCase)))
				.Select(e => e.GetText().Trim()).ToArray();
		}

		protected virtual otString MetadataString(string qualifiedName)
		{
			string value = MetadataValues(qualifiedName).FirstOrDefault();
			return value == null ? null : otString.CreateString(value);
		}

		protected virtual otArray<otString> MetadataArray(string qualifiedName)
		{
			string[] values = MetadataValues(qualifiedName);
			if (values.Length == 0)
			{
				// Returns null rather than an empty array when nothing matches.
				return null;
			}
			otMutableArray<otString> array = new otMutableArray<otString>();
			foreach (string value in values)
			{
				array.Append(otString.CreateString(value));
			}
			return array;
		}

		protected virtual long MetadataInt64(string qualifiedName, long defaultValue)
		{
			long value;
			string text = MetadataValues(qualifiedName).FirstOrDefault();
			// A missing value, or one that doesn't parse as a long, gives the default: for
			// example, "12" gives 12 but "12a" gives defaultValue.
			return text != null && long.TryParse(text, out value) ? value : defaultValue;
		}

		protected virtual long ParseProductId()
		{
			if (mMetadata != null)
			{
				// The first dc:identifier made of the prefix and a number wins, with the prefix
				// matched ignoring case: for example, "urn:ot_productid:123" gives 123.
				// Identifiers in other forms are passed over.
				foreach (otXmlElement identifier in Elements(mMetadata).Where(e => e.IsTagNamed("dc:identifier")))
				{
					string text = identifier.GetText().Trim();
					long value;
					if (text.StartsWith(PRODUCT_ID_PREFIX, StringComparison.OrdinalIgnoreCase) && long.TryParse(text.Substring(PRODUCT_ID_PREFIX.Length), out value))
					{
						return value;
					}
				}
			}
			// 0 when no identifier carries a product id.
			return 0L;
		}

		public virtual otString GetRootOPFPath()
		{
			return mRootOpfPath;
		}

		public virtual otString GetTitle()
		{
			return MetadataString("dc:title");
		}

		public virtual otString GetAbbreviatedTitle()
		{
			return MetadataString("ot:abbrtitle");
		}

		public virtual otArray<otString> GetCreators()
		{
			return MetadataArray("dc:creator");
		}

		/// <summary>
		/// The library categories: dc:subject elements of type "ot".
		/// </summary>
		public virtual otArray<otString> GetCategories()
		{
			if (mMetadata == null)
			{
				return null;
			}
			// Only dc:subject elements whose type attribute equals "ot", ignoring case, count; all
			// other subjects are left out.
			string[] values = Elements(mMetadata).Where(e => e.IsTagNamed("dc:subject") && string.Equals(e.GetAttr("type"), "ot", StringComparison.OrdinalIgnoreCase))
				.Select(e => e.GetText().Trim()).ToArray();
			if (values.Length == 0)
			{
				return null;
			}
			otMutableArray<otString> array = new otMutableArray<otString>();
			foreach (string value in values)
			{
				array.Append(otString.CreateString(value));
			}
			return array;
		}

		public virtual otArray<otString> GetResourceTypes()
		{
			return MetadataArray("dc:resourceType");
		}

		public virtual otString GetPublisherName()
		{
			return MetadataString("dc:publisher");
		}

		public virtual otString GetCopyright()
		{
			return MetadataString("dc:rights");
		}

		public virtual int GetLanguage()
		{
			// The language is read as a number, so a non-numeric value gives 0.
			return (int)MetadataInt64("dc:language", 0L);
		}

		public virtual long GetProductId()
		{
			return mProductId;
		}

		public virtual int GetMinApiLevel()
		{
			return (int)MetadataInt64("otdc:min_api_level", 0L);
		}

		public virtual long GetBuildTimeStamp()
		{
			return MetadataInt64("otdc:buildtimestamp", 0L);
		}

		public virtual otString GetTOCItemID()
		{
			return mTocItemId;
		}

		public virtual bool IsApp()
		{
			// These flags are true for any non-zero integer value; a missing or non-numeric value
			// is false.
			return MetadataInt64("ot:is_app", 0L) != 0L;
		}

		public virtual bool IsForceVerseCanonical()
		{
			return MetadataInt64("ot:canonical_forced", 0L) != 0L;
		}

		public virtual bool GetCreateTocFromVerseData()
		{
			return MetadataInt64("ot:create_toc_from_verse_data", 0L) != 0L;
		}

		public virtual bool ShouldForceSingleColumn()
		{
			return MetadataInt64("ot:force_single_column", 0L) != 0L;
		}

		public virtual long GetStrongsDictionaryId()
		{
			return MetadataInt64("ot:strongs_dictionary_id", 0L);
		}

		public virtual long GetDefaultDictionaryId()
		{
			return MetadataInt64("ot:default_dictionary_id", 0L);
		}

		public virtual int GetDRMViolationAction()
		{
			return (int)MetadataInt64("ot:drm_violation_action", 0L);
		}

		public virtual int GetDRMTrialPeriod()
		{
			return (int)MetadataInt64("ot:drm_trial_period", 0L);
		}

		public virtual int GetDRMMaxDevices()
		{
			return (int)MetadataInt64("ot:drm_max_devices", 0L);
		}

		public virtual otArray<otEPubSpineItem> GetSpineItems()
		{
			return mSpineItems;
		}

		public virtual otArray<otString> GetSpineIDs()
		{
			// Keeps the distinct spine ids in first-seen order: for example, items in spines main,
			// notes, main give main, notes.
			otMutableArray<otString> ids = new otMutableArray<otString>();
			for (int i = 0; i < mSpineItems.Length(); i++)
			{
				otString spineId = mSpineItems.GetAt(i).GetSpineId();
				bool found = false;
				for (int j = 0; j < ids.Length() && !found; j++)
				{
					found = ids.GetAt(j).Equals(spineId.ToPlatformString(), false);
				}
				if (!found)
				{
					ids.Append(spineId);
				}
			}
			return ids;
		}

		public virtual otDictionary GetManifest()
		{
			return mManifest;
		}

		public virtual otArray<otObject> GetGuideItems()
		{
			return mGuideItems;
		}

		public virtual otEPubManifestItem GetManifestItemForId(otString _id)
		{
			// A null id returns null without touching the dictionary.
			return _id == null ? null : mManifest.GetValueForKey(_id) as otEPubManifestItem;
		}

		public virtual otArray<otEPubManifestItem> GetManifestItemsWithHrefSuffix(otString suffix)
		{
			otMutableArray<otEPubManifestItem> items = new otMutableArray<otEPubManifestItem>();
			for (int i = 0; i < mManifestItems.Length(); i++)
			{
				otEPubManifestItem item = mManifestItems.GetAt(i);
				// The suffix match ignores case, so ".XHTML" matches an href of "ch1.xhtml".
				if (item.GetHref().ToPlatformString().EndsWith(suffix.ToPlatformString(), StringComparison.OrdinalIgnoreCase))
				{
					items.Append(item);
				}
			}
			return items;
		}

		public virtual otArray<otEPubManifestItem> GetCSSManifestItems()
		{
			otMutableArray<otEPubManifestItem> items = new otMutableArray<otEPubManifestItem>();
			for (int i = 0; i < mManifestItems.Length(); i++)
			{
				otEPubManifestItem item = mManifestItems.GetAt(i);
				otString mediaType = item.GetMediaType();
				// Any media type containing "css" in any case counts, such as "text/css"; items
				// without a media type are skipped.
				if (mediaType != null && mediaType.ToPlatformString().IndexOf("css", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					items.Append(item);
				}
			}
			return items;
		}
	}
}
