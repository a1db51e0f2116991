using core.sybeTor.ePub;
using core.sybeTor.ePub.util;
using core.sybeTor.location;
using core.evdaTix.builder.util;
using core.talleVia.prideDexs;
using core.talleVia.util;
using core.talleVia.file;
using core.talleVia.types;
using core.talleVia.xml.sax2.nodes;

/*! \brief Write pub DOM to a file.
 * This class writes the DOM produced from a pub file to a file.
 */
namespace core.evdaTix.builder.workers
{
	class otPubDomWriter : otObject
	{
		private long mProductId;
		private long mFileIndex;

		public otPubDomWriter()
		{
			mProductId = 0;
			mFileIndex = 0;
		}

		/**
		 * Write a DOM to a file. This method writes a DOM object to the file, and during the process it
		 * marks the node locations in the DOM with their location in the file.
		 */
		public virtual otPubDomNode WriteToFile(otXmlElement root, otEPubManifestItem item, otEPubResource inEPub)
		{
			// Product id and file index are kept on the writer so every location recorded during
			// this write refers to the same file.
			mProductId = item.GetProductId();
			mFileIndex = inEPub.IndexOfFileItem(item);

			otFile file = inEPub.GetFileForManifestItem(item);
			// The file is made anew, as the OPF rewrite does, so no tail of a longer original is
			// left after the written root element.
			core.talleVia.storage.IStorageFile inFile = file.GetFileReference();
			file.SetFileReference(inFile.GetParent().CreateFile(inFile.GetName(), core.deprecated.dortaRia.common.otEnum.CreationOptions.CreationOptionReplaceExisting));
			file.Open(otFile.RDWR);
			otPubDomNode rootNode = new otPubDomNode(root);
			this._writeToFile(rootNode, file);
			file.Close();
			return rootNode;
		}

		private void _writeToFile(otPubDomNode node, otFile file)
		{
			otXmlNode nodePhysical = node.GetNode();
			if (((nodePhysical is otXmlTextNode))) {
				otXmlTextNode text = (otXmlTextNode)(nodePhysical);
				// Text is written with entities escaped so the rewritten file stays valid XML;
				// UTF-8 keeps the offsets in bytes.
				otString escapedText = otStringUtilities.CreateStringByEscapingEntitiesForXML(otString.CreateString(text.GetText()));
				file.otWriteStringAsUTF8(escapedText);
				escapedText = null;
			}
			else if (((nodePhysical is otXmlElement))) {
				otXmlElement element = (otXmlElement)(nodePhysical);
				// The element's location is its byte offset in the file right before its start
				// tag, taken before anything for it is written.
				long loc = file.Tell();
				otEPubLocation location = otEPubLocation.CreateFromPhysicalLocation(mProductId, mFileIndex, loc);
				node.SetLocation(location);
				location = null;

				file.otWriteStringAsUTF8(element.GetStartTagString());

				otArray<otPubDomNode> children = node.GetChildren();
				// Element children are read without a null check, so every element node must have
				// a child array.
				int count = children.Length();
				for (int i = 0; i < count; i++)
					this._writeToFile(children.GetAt(i), file);

				file.otWriteStringAsUTF8(element.GetEndTagString());
			}
			else if (((nodePhysical is otXmlCDataNode))) {
				// CDATA content is written as is, without escaping.
				file.otWriteStringAsUTF8(otString.StringWithFormat("<![CDATA[%1$@]]>", ((otXmlCDataNode)(nodePhysical)).GetText()));
			}
		}
	}
}
