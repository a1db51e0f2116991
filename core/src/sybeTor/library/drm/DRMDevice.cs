/*
 * Holds one device entry read from a DRM manifest. Parse copies the text of each deviceKey child
 * of the given element into mDeviceKey, and GetDeviceKey returns that same mutable string.
 */
using core.talleVia.prideDexs;
using core.talleVia.storage;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.xml.sax2.nodes;

namespace core.sybeTor.library.drm
{

	//
	//	DRMDevice
	//
	class DRMDevice : otObject
	{
		protected otMutableString mDeviceKey; 

		public DRMDevice()
		{
			mDeviceKey = otMutableString.CreateMutableString ();		
		}

		public virtual otMutableString GetDeviceKey()
		{
			return mDeviceKey;
		}

		public virtual void Parse(otXmlElement tag)
		{
			otArray<otXmlNode> children = tag.GetChildren();
			int count = children.Length();
			for (int i=0; i<count; i++)
			{
				tag = children.GetAt(i) as otXmlElement;
				if ((tag != null) && tag.IsTagNamed("deviceKey"))
				{
					// If several deviceKey children exist, the last one wins, because each copy
					// overwrites the same string.
					mDeviceKey.Strcpy(tag.GetText());
				}
			}
		}
	}
}
