/*
 * Models an element of an HTML or XML tree as a tag name, an attribute dictionary and an ordered
 * list of child nodes whose parent links are kept by otXmlNode.SetParent. Lookup helpers walk
 * children depth first in document order. Serialization writes the start tag, then each child
 * recursively, then the end tag, either into a string or straight to a file.
 * GetDOMPathToThisElement turns an element's ancestry into a slash path, and
 * BuildDOMStackFromString parses such a path into a stack of bare elements. IsEqual compares name,
 * attributes and children, and treats JSON-looking attribute values as equal when they parse to
 * the same structure.
 */
using core.talleVia.exception;
using core.talleVia.file;
using core.talleVia.json;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace core.talleVia.xml.sax2.nodes
{
	[DebuggerDisplay("{GetDebuggerDisplay()}")]
	internal class otXmlElement : otXmlNode
	{
		protected otMutableArray<otXmlNode> mChildren;     // array of <otXmlNode>
		/// <summary>
		/// The constructor replaces a null argument with an empty dictionary, so this field is set
		/// on every instance it builds.
		/// </summary>
		protected otDictionary mAttributes;     // dictionary of <string, string>

		// useful tag constants
		internal const string TAG_NAME_ANCHOR = "a";
		internal const string TAG_NAME_BODY = "body";
		internal const string TAG_NAME_BUTTON = "button";
		internal const string TAG_NAME_CENTER = "center";
        internal const string TAG_NAME_DEFINITION_LIST = "dl";
        internal const string TAG_NAME_DEFINITION_TERM = "dt";
        internal const string TAG_NAME_DEFINITION_DESCRIPTION = "dd";
        internal const string TAG_NAME_DIV = "div";
		internal const string TAG_NAME_FORM = "form";
		internal const string TAG_NAME_HTML = "html";
		internal const string TAG_NAME_HEADER_1 = "h1";
		internal const string TAG_NAME_HEADER_2 = "h2";
		internal const string TAG_NAME_HEADER_3 = "h3";
		internal const string TAG_NAME_HEADER_4 = "h4";
		internal const string TAG_NAME_HEADER_5 = "h5";
		internal const string TAG_NAME_HEADER_6 = "h6";
		internal const string TAG_NAME_HEAD = "head";
		internal const string TAG_NAME_IMAGE = "img";
		internal const string TAG_NAME_LINE_BREAK = "br";
		internal const string TAG_NAME_LINK = "link";
		internal const string TAG_NAME_LIST_ELEMENT = "li";
        internal const string TAG_NAME_MARK = "mark";
		internal const string TAG_NAME_META = "meta";
		internal const string TAG_NAME_ORDERED_LIST = "ol";
		internal const string TAG_NAME_PARAGRAPH = "p";
		internal const string TAG_NAME_SCRIPT = "script";
        internal const string TAG_NAME_SECTION = "section";
        internal const string TAG_NAME_SPAN = "span";
		internal const string TAG_NAME_STYLE = "style";
		internal const string TAG_NAME_TABLE = "table";
		internal const string TAG_NAME_TABLE_CELL = "td";
        internal const string TAG_NAME_TABLE_HEADER = "th";
		internal const string TAG_NAME_TABLE_ROW = "tr";
		internal const string TAG_NAME_TITLE = "title";
		internal const string TAG_NAME_UNORDERED_LIST = "ul";



		// useful attributes constants

		internal const string ATTRIBUTE_ALTERTNATE_TEXT = "alt";
		internal const string ATTRIBUTE_CLASS = "class";

		internal const string ATTRIBUTE_DATA_ANNOTATION_ID = "data-aid";
		internal const string ATTRIBUTE_DATA_ENTITY = "data-entity";
        internal const string ATTRIBUTE_DATA_DICT = "data-dict";
        internal const string ATTRIBUTE_DATA_DICT_ALT = "data-dict_alt";
        internal const string ATTRIBUTE_DATA_HREF = "data-href";
        internal const string ATTRIBUTE_DATA_LEMMA = "data-lemma";
		internal const string ATTRIBUTE_DATA_PARSE = "data-parse";
		internal const string ATTRIBUTE_DATA_TITLE = "data-title";
		internal const string ATTRIBUTE_DATA_TYPE = "data-type";
		internal const string ATTRIBUTE_DATA_VERSE = "data-verse";
		internal const string ATTRIBUTE_DATA_VERSE_RANGE = "data-vrange";
        internal const string ATTRIBUTE_DATA_VERSE_LINK = "data-vlink";
		internal const string ATTRIBUTE_DATA_VERSE_NUMBER = "data-vnum";
		internal const string ATTRIBUTE_DATA_RESOURCE_GUIDE_LOCATION = "data-rgloc";
		internal const string ATTRIBUTE_DATA_VERSE_REFERENCED = "data-verse-referenced";
		internal const string ATTRIBUTE_DATA_STRONGS = "data-strongs";

		internal const string ATTRIBUTE_HREF = "href";
		internal const string ATTRIBUTE_ID = "id";
		internal const string ATTRIBUTE_NAME = "name";
		internal const string ATTRIBUTE_RELATION = "rel";
		internal const string ATTRIBUTE_STYLE = "style";
		internal const string ATTRIBUTE_SOURCE = "src";
		internal const string ATTRIBUTE_TITLE = "title";
		internal const string ATTRIBUTE_TYPE = "type";

		internal const string ATTRIBUTE_VALUE_DATA_PARSE_STRONGS = "strongs";
		internal const string ATTRIBUTE_VALUE_DATA_PARSE_LEMMA = "lemma";
		internal const string ATTRIBUTE_VALUE_DATA_PARSE_LEMMA_ID = "lemma-id";
		internal const string ATTRIBUTE_VALUE_DATA_PARSE_PARSING = "parse";
		internal const string ATTRIBUTE_VALUE_DATA_PARSE_GK = "gk";


		/// <summary>
		/// BuildDOMStackFromString drops attributes with this name when it rebuilds elements from a
		/// path.
		/// </summary>
		internal const string ATTRIBUTE_BLOCK_ID = "data-block_id";

		internal const string WORD_SEQUENCE_ID = "data-seq_id";

		internal const string ATTRIBUTE_IMAGE_ID = "data-image_id";

		internal const string ATTRIBUTE_OLD_SOURCE = "data-old_source";

		internal const string ATTRIBUTE_PARAGRAPH_HASH = "data-i";

		internal const string ATTRIBUTE_WORD_LOCATION = "data-wl";

		void convHelper() { }
		#region Static Methods
		/// <summary>
		/// Searches depth first in document order, compares tag names ignoring case, and returns
		/// the first match or null; parentNode itself is never tested. For children [span &gt; b,
		/// b], a search for "b" returns the b inside span, because each child's subtree is searched
		/// before its next sibling.
		/// </summary>
		public static otXmlElement GetFirstChildWithName(otXmlElement parentNode, string tagName)
		{
			otArray<otXmlNode> nodes = parentNode.GetChildren();
			for (int i = 0; i < nodes.Length(); i++)
			{
				otXmlElement e = nodes.GetAt(i) as otXmlElement;
				if (e != null)
				{
					if (e.GetName().Equals(tagName, StringComparison.OrdinalIgnoreCase))
						return e;
					otXmlElement foundElement = GetFirstChildWithName(e, tagName);
					if (foundElement != null)
						return foundElement;
				}
			}
			return null;
		}

		/// <summary>
		/// Collects matches in document order into a new array. With recursive false only direct
		/// children are tested; with true every descendant is tested. The parent is never included.
		/// </summary>
		public static otArray<otXmlElement> GetChildrenWithName(otXmlElement parent, string tagName, bool recursive)
		{
			otMutableArray<otXmlElement> childrenArray = new otMutableArray<otXmlElement>();

			_appendChildrenWithName(parent, tagName, recursive, childrenArray);
			return childrenArray;
		}

		/// <summary>
		/// Appends to the caller's array instead of returning one, so a single array is shared
		/// across the whole recursion. A matching element is still descended into, so nested
		/// elements with the same name all appear, outer before inner.
		/// </summary>
		protected static void _appendChildrenWithName(otXmlElement parent, string tagName, bool recursive,
			otMutableArray<otXmlElement> childrenArray)
		{
			otArray<otXmlNode> children = parent.GetChildren();
			int numChildren = children.Length();
			for (int i = 0; i < numChildren; i++)
			{
				otXmlElement childElement = children.GetAt(i) as otXmlElement;
				if (childElement != null)
				{
					if (childElement.IsTagNamed(tagName))
						childrenArray.Append(childElement);
					if (recursive)
						_appendChildrenWithName(childElement, tagName, recursive, childrenArray);
				}
			}
		}
		#endregion

		#region Constructors

		/// <summary>
		/// Keeps the given attribute dictionary itself rather than a copy of it, so later changes
		/// through either reference affect this element.
		/// </summary>
		public otXmlElement(string name, otDictionary attributes)
			: base(name)
		{
			mChildren = new otMutableArray<otXmlNode>();
			if (attributes != null)
				mAttributes = attributes;
			else
				mAttributes = new otDictionary();
		}

		#endregion

		#region Methods
		/// <summary>
		/// Uses ordinal matching that ignores case, so "IMG" and "img" both match TAG_NAME_IMAGE.
		/// </summary>
		public virtual Boolean IsTagNamed(string name)
		{
			return mName.Equals(name, StringComparison.OrdinalIgnoreCase);
		}

		public virtual otArray<otXmlNode> GetChildren()
		{
			return mChildren.CopyToArray<otXmlNode>();
		}

		public virtual int GetChildrenCount()
		{
			return mChildren.Length();
		}

		public virtual void RemoveAllChildren()
		{
			mChildren.Clear();
		}

		// removes from old parent and sets its new parent.
		public virtual void AppendChild(otXmlNode node)
		{
			InsertBefore(node, null);
		}

		// removes from old parent and sets its new parent.
		public virtual void InsertBefore(otXmlNode node, otXmlNode refNode)
		{
			// SetParent runs first, so the node leaves a different former parent's list before it
			// is added here.
			node.SetParent(this);
			int index;
			// A null refNode, or one not found among the children by instance, turns this into an
			// append. Otherwise the node takes refNode's index and refNode moves one place later.
			if (refNode == null || (index = mChildren.GetIndexOfInstance(refNode)) < 0)
				mChildren.Append(node);
			else
				mChildren.InsertAt(node, index);
		}

		public virtual void Remove(otXmlNode node)
		{
			mChildren.Remove(node);
			// The node's link still points here, so SetParent(null) calls back into this Remove
			// once. That second SetParent(null) finds no link and ends the cycle.
			node.SetParent(null);
		}

		public virtual otDictionary GetAttributes()
		{
			return mAttributes;
		}

		/// <summary>
		/// Returns null when the key is absent; a stored value of any type is converted to a string
		/// through ToOTString.
		/// </summary>
		public virtual string GetAttr(string name)
		{
			otObject value = mAttributes.GetValueForKey(name);
			return value == null ? null : value.ToOTString().ToPlatformString();
		}

		public virtual void SetAttr(string name, string value)
		{
			mAttributes.SetValueForKey(name, value);
		}

		public virtual void RemoveAttr(string name)
		{
			mAttributes.RemoveValueForKey(name);
		}

		/// <summary>
		/// Concatenates the text of the children in order and recurses through nested elements, so
		/// markup is dropped: &lt;p&gt;a&lt;b&gt;c&lt;/b&gt;&lt;/p&gt; gives "ac".
		/// </summary>
		public override string GetText()
		{
			otMutableString buffer = otMutableString.CreateMutableString();
			int n = mChildren.Length();
			for (int i = 0; i < n; i++)
				buffer.Append(mChildren.GetAt(i).GetText());
			string result = buffer.ToPlatformString();
			buffer = null;
			return result; ;
		}

		public virtual string GetStartTagString()
		{
			otMutableString stringBuilder = otMutableString.CreateMutableString();
			AppendStartTagString(stringBuilder);
			string result = stringBuilder.ToPlatformString();
			stringBuilder = null;
			return result; ;
		}

		/// <summary>
		/// Writes "&lt;name", then a space and the attributes when there are any, then "&gt;". An
		/// img start tag is closed in place, so img with src x gives "&lt;img src='x'/&gt;". This
		/// is why AppendEndTagString writes nothing for img.
		/// </summary>
		public virtual void AppendStartTagString(otMutableString stringBuilder)
		{
			stringBuilder.Append('<');
			stringBuilder.Append(mName);
			if (mAttributes != null && mAttributes.GetNumberOfKeys() > 0)
			{
				stringBuilder.Append(' ');
				AppendAttributesString(stringBuilder);
			}
			if (IsTagNamed(TAG_NAME_IMAGE))
			{
				stringBuilder.Append("/");
			}
			stringBuilder.Append('>');
		}

		public virtual string GetEndTagString()
		{
			otMutableString stringBuilder = otMutableString.CreateMutableString();
			AppendEndTagString(stringBuilder);
			string result = stringBuilder.ToPlatformString();
			stringBuilder = null;
			return result;
		}

		/// <summary>
		/// Writes "&lt;/name&gt;" for every element except img, whose start tag already closes
		/// itself.
		/// </summary>
		public virtual void AppendEndTagString(otMutableString stringBuilder)
		{
			if (!IsTagNamed(TAG_NAME_IMAGE))
			{
				stringBuilder.Append("</");
				stringBuilder.Append(mName);
				stringBuilder.Append('>');
			}
		}

		public virtual string GetAttributesString()
		{
			otMutableString stringBuilder = otMutableString.CreateMutableString();
			AppendAttributesString(stringBuilder);
			string result = stringBuilder.ToPlatformString();
			stringBuilder = null;
			return result;
		}

		/// <summary>
		/// Writes key='value' pairs separated by single spaces, in the order GetKeys returns them.
		/// Values are entity escaped and wrapped in single quotes; keys are written unchanged. For
		/// class=a and id=b the output is "class='a' id='b'". The key='value' form is what
		/// BuildDOMStackFromString splits apart again.
		/// </summary>
		public virtual void AppendAttributesString(otMutableString stringBuilder)
		{
			otDictionary atts = mAttributes;
			if (atts == null)
				return;
			int count = atts.GetNumberOfKeys();
			if (count == 0)
				return;
			otArray<otObject> keys = atts.GetKeys();
			for (int i = 0; i < count; i++)
			{
				otString attKey = keys.GetAt(i).ToOTString();
				otString attValue = atts.GetValueForKey(attKey).ToOTString();
				if (i > 0)
					stringBuilder.Append(' ');
				stringBuilder.Append((string)attKey);
				stringBuilder.Append("='");
				string escWords = otStringUtilities.CreateStringByEscapingEntitiesForXML(attValue.ToPlatformString());
				stringBuilder.Append(escWords);
				stringBuilder.Append('\'');
				escWords = null;
			}
		}

		/// <summary>
		/// Matches h1 through h6, ignoring case like every IsTagNamed call.
		/// </summary>
		public virtual bool IsHeader()
		{
			return IsTagNamed(TAG_NAME_HEADER_1) || IsTagNamed(TAG_NAME_HEADER_2) ||
				IsTagNamed(TAG_NAME_HEADER_3) || IsTagNamed(TAG_NAME_HEADER_4) ||
				IsTagNamed(TAG_NAME_HEADER_5) || IsTagNamed(TAG_NAME_HEADER_6);
		}

		/// <summary>
		/// Builds the path recursively from the root down. Each ancestor contributes "/name", plus
		/// "[attributes]" when it has any. ignoreLeaf drops only this element, because ancestors
		/// are always called with false. ignoreHTMLAndBodyTags drops html and body levels at every
		/// depth. For html &gt; body &gt; div class=x &gt; p, calling on p with ignoreLeaf false
		/// and ignoreHTMLAndBodyTags true gives "/div[class='x']/p"; with ignoreLeaf true it gives
		/// "/div[class='x']".
		/// </summary>
		public virtual string GetDOMPathToThisElement(bool ignoreLeaf, bool ignoreHTMLAndBodyTags)
		{
			otXmlElement parent = GetParent();
			string parentDOM = parent == null ? "" : parent.GetDOMPathToThisElement(false, ignoreHTMLAndBodyTags);
			if (!ignoreLeaf)
			{
				otMutableString DOMPath = otMutableString.CreateMutableString(parentDOM);
				if (!ignoreHTMLAndBodyTags || (!IsTagNamed(TAG_NAME_HTML) && !IsTagNamed(TAG_NAME_BODY)))
				{
					DOMPath.Append("/");
					DOMPath.Append(GetName());
					if (mAttributes != null && mAttributes.GetNumberOfKeys() > 0)
					{
						DOMPath.Append("[");
						DOMPath.Append(GetAttributesString());
						DOMPath.Append("]");
					}
				}
				parentDOM = DOMPath.ToPlatformString();
				DOMPath = null;
			}
			return parentDOM;
		}

		/// <summary>
		/// Creates new elements for html and body and pushes them first, then pushes one new
		/// element per path part, so the last part ends on top. The elements are only stacked and
		/// never linked as parent and child.
		/// </summary>
		public static otStack<otXmlElement> BuildDOMStackFromString(string path)
		{
			otStack<otXmlElement> stack = new otStack<otXmlElement>();
			otArray<otString> parts;
			otXmlElement htmlObj = new otXmlElement(TAG_NAME_HTML, null);
			stack.Push(htmlObj);
			htmlObj = null;
			otXmlElement bodyObj = new otXmlElement(TAG_NAME_BODY, null);
			stack.Push(bodyObj);
			bodyObj = null;
			// Passes the single quote to Explode as both quote characters, matching the quotes
			// AppendAttributesString puts around values.
			parts = otString.StringWithWChars(path).Explode('/', '\'', '\'');
			if (parts != null)
			{
				int count = parts.Length();
				for (int tagIndex = 0; tagIndex < count; tagIndex++)
				{
					otString tag = parts.GetAt(tagIndex);
					// The code below needs bracketLocation > 0. A part starting with '[' therefore
					// keeps its whole text as the tag name and gets no attributes.
					int bracketLocation = tag.IndexOf(0, '[');
					int EndBracketLocation = tag.IndexOf(0, ']');
					// The attribute section ends at the last ']', since quoted values may contain brackets.
					while (EndBracketLocation >= 0 && EndBracketLocation + 1 < tag.Length())
					{
						int nextBracketLocation = tag.IndexOf(EndBracketLocation + 1, ']');
						if (nextBracketLocation < 0)
							break;
						EndBracketLocation = nextBracketLocation;
					}
					otString tagName = tag;
					if (bracketLocation > 0)
						tagName = tag.Substring(0, bracketLocation);
					otXmlElement elem = new otXmlElement(tagName.ToPlatformString(), null);
					if (bracketLocation > 0 && EndBracketLocation > bracketLocation)
					{
						// The text between the first '[' and the last ']' is split on spaces with
						// the same quote handling, giving one name=value item per attribute.
						otArray<otString> attributes = tag.Substring(bracketLocation + 1, EndBracketLocation).Explode(' ',
							'\'', '\'');
						if (attributes != null)
						{
							int count2 = attributes.Length();
							for (int attrIndex = 0; attrIndex < count2; attrIndex++)
							{
								otString attribute = attributes.GetAt(attrIndex);
								int equalLocation = attribute.IndexOf(0, '=');
								// Items without '=', or with '=' as their first character, are
								// skipped.
								if (equalLocation > 0)
								{
									otString attrName = attribute.Substring(0, equalLocation);
									if (!attrName.Equals(ATTRIBUTE_BLOCK_ID, true))
									{
										// The value is entity unescaped, reversing the escaping
										// AppendAttributesString applied, before the surrounding
										// quotes are handled.
										otMutableString attrValue = otMutableString.CreateMutableString(
											otStringUtilities.CreateStringByUnescapingEntitiesForXML(attribute.Substring(
												equalLocation + 1, attribute.Length() - 1)));
										// Each quote is checked separately, so a value that has
										// only one of the two quotes still loses that one.
										if (attrValue.Length() > 0 && attrValue.CharAt(0) == '\'')
											attrValue.SetToSubstring(1, attrValue.Length() - 1);
										if (attrValue.Length() > 0 && attrValue.CharAt(attrValue.Length() - 1) == '\'')
											attrValue.SetToSubstring(0, attrValue.Length() - 1);
										elem.SetAttr(attrName.ToPlatformString(), attrValue.ToPlatformString());
										attrValue = null;
									}
								}
							}
						}
					}
					stack.Push(elem);
					elem = null;
				}
			}
			return stack;
		}

		/// <summary>
		/// Serializes a node and its subtree to a string. Text nodes are entity escaped. Elements
		/// are written as start tag, children and end tag. CDATA text is wrapped in a CDATA section
		/// without escaping. Any other node type, such as a comment, yields an empty string. A p
		/// holding the text "hi" gives "&lt;p&gt;hi&lt;/p&gt;".
		/// </summary>
		public static string OuterXml(otXmlNode node)
		{
			otXmlTextNode textNode = node as otXmlTextNode;
			if (textNode != null)
			{
				return otStringUtilities.CreateStringByEscapingEntitiesForXML(textNode.GetText());
			}
			otXmlElement element = node as otXmlElement;
			if (element != null)
			{
				otMutableString sb = otMutableString.CreateMutableString();
				element.AppendStartTagString(sb);
				otArray<otXmlNode> children = element.GetChildren();
				int n = children.Length();
				for (int i = 0; i < n; i++)
					sb.Append(OuterXml(children.GetAt(i)));
				element.AppendEndTagString(sb);
				string result = sb.ToPlatformString();
				sb = null;
				return result;
			}

			otXmlCDataNode cDataNode = node as otXmlCDataNode;
			if (cDataNode != null)
			{
				return otObjectFactory.CreateFormatString("<![CDATA[%1$@]]>", cDataNode.GetText());
			}
			return "";
		}

		/// <summary>
		/// Writes the same markup OuterXml produces, but piece by piece as UTF-8 through file.
		/// Recursing this way means no string for the whole subtree is ever built. Comments and any
		/// other node types write nothing.
		/// </summary>
		public static void WriteToFile(otXmlNode node, otFile file)
		{
			// see if it's a text node
			otXmlTextNode textNode = node as otXmlTextNode;
			if (textNode != null)
			{
				string s = otStringUtilities.CreateStringByEscapingEntitiesForXML(textNode.GetText());
				file.otWriteStringAsUTF8(s);
				s = null;
				return;
			}

			otXmlElement element = node as otXmlElement;
			if (element != null)
			{
				string s = element.GetStartTagString();
				file.otWriteStringAsUTF8(s);
				s = null;
				otArray<otXmlNode> children = element.GetChildren();
				int n = children.Length();
				for (int i = 0; i < n; i++)
					WriteToFile(children.GetAt(i), file);
				s = element.GetEndTagString();
				file.otWriteStringAsUTF8(s);
				s = null;
				return;
			}

			otXmlCDataNode cDataNode = node as otXmlCDataNode;
			if (cDataNode != null)
			{
				string s = otObjectFactory.CreateFormatString("<![CDATA[%1$@]]>", cDataNode.GetText());
				file.otWriteStringAsUTF8(s);
				s = null;
				return;
			}
		}

		/// <summary>
		/// Two elements are equal when their tag names match ignoring case, their attribute counts
		/// match, and each attribute of this element has a value in the other that matches either
		/// as text or as parsed JSON. Their children must also match pairwise, in order, through
		/// each child's own IsEqual. Keys that are not IString are skipped.
		/// </summary>
		public override bool IsEqual(otObject obj)
		{
			otXmlElement element = obj as otXmlElement;
			if (obj == null || element == null)
				return false;
			if (!IsTagNamed(element.GetName()))
				return false; // elements don't have the same tag
			otDictionary d1 = GetAttributes();
			otDictionary d2 = element.GetAttributes();
			// Counts are compared first, so the loop below only has to look up this element's keys
			// in the other element.
			if (d1.GetNumberOfKeys() != d2.GetNumberOfKeys())
				return false;
			int keyCount = d1.GetNumberOfKeys();
			otArray<otObject> d1Keys = d1.GetKeys();
			if (d1Keys != null)
			{
				for (int i = 0; i < keyCount; i++)
				{
					IString key = d1Keys.GetAt(i) as IString;
					if (key != null)
					{
						string d1Attr = GetAttr(key.ToPlatformString());
						string d2Attr = element.GetAttr(key.ToPlatformString());
						// An attribute missing from the other element makes the two unequal before
						// any values are compared.
						if (d1Attr == null || d2Attr == null)
							return false;

						if (d1Attr != d2Attr)
						{
							bool bareCheck = true;
							otString d1Str = otString.StringWithWChars(d1Attr);
							// Only values starting with '[' or '{' are tried as JSON; any other
							// value must match exactly. For example, {"a":1,"b":2} and
							// {"b":2,"a":1} differ as text but compare equal here.
							if (d1Str.StartsWith("[", false) || d1Str.StartsWith("{", false))
							{
								otMutableString d1mStr = otMutableString.CreateMutableString(d1Attr);
								otMutableString d2mStr = otMutableString.CreateMutableString(d2Attr);
								otString str1OTX = otStringUtilities.CreateStringByUnescapingEntitiesForXML(d1mStr);
								otString str2OTX = otStringUtilities.CreateStringByUnescapingEntitiesForXML(d2mStr);
								// Unescaping is applied twice so that doubly escaped values, for
								// example "&amp;quot;", become plain quotes before parsing.
								otString str1 = otStringUtilities.CreateStringByUnescapingEntitiesForXML(str1OTX);
								otString str2 = otStringUtilities.CreateStringByUnescapingEntitiesForXML(str2OTX);
								d2mStr = null;
								try
								{
									IJsonValue val1 = otJsonUtility.Parse(str1.ToPlatformString());
									IJsonValue val2 = otJsonUtility.Parse(str2.ToPlatformString());
									if (val1 != null && val2 != null && IsJsonObjectsEqual(val1, val2))
										bareCheck = false;
								}
								catch (otException)
								{
									bareCheck = true; //revert to bare comparison
								}
								d1mStr = null;
								str1 = null;
								str2 = null;
							}

							// bareCheck is still true when JSON was not tried, when either parse
							// returned null, or when the parsed structures differed.
							if (bareCheck && d1Attr != d2Attr)
								return false; // elements don't have the same attribute value

						}
					}
				}
			}
			// now test children
			otArray<otXmlNode> node2Children = element.GetChildren();
			if ((mChildren == null && node2Children != null) ||
				(mChildren != null && node2Children == null) ||
				(mChildren != null && node2Children != null && mChildren.Length() != node2Children.Length()))
				return false; // elements don't have the same number of children
			int childrenCount = mChildren.Length();
			for (int cIndex = 0; cIndex < childrenCount; cIndex++)
			{
				otXmlNode n1 = mChildren.GetAt(cIndex);
				otXmlNode n2 = node2Children.GetAt(cIndex);
				if (!n1.IsEqual(n2))
				{
					return false; // the child nodes are not the same
				}
			}
			return true;
		}

		/// <summary>
		/// Compares two JSON values by structure. Objects match by key set and by the value of each
		/// key, regardless of key order. Arrays match element by element, in order. Any other value
		/// is compared by its Stringify text. check5 stays true only while neither value has been
		/// handled as an object or an array, and that is what selects the final text comparison. An
		/// object compared with an array or a scalar is unequal, and so is an array compared with a
		/// scalar.
		/// </summary>
		public static bool IsJsonObjectsEqual(IJsonValue v1, IJsonValue v2)
		{
			if (v1 != null && v2 == null)
				return false;
			if (v1 == null && v2 != null)
				return false;

			if (v1 == null && v2 == null)
				return true;

			IJsonObject o1Obj = v1 as IJsonObject;
			IJsonObject o2Obj = v2 as IJsonObject;
			bool result = true;
			bool check5 = true;
			if (o1Obj != null && o2Obj != null)
			{
				check5 = false;
				otArray<otString> o1Keys = o1Obj.GetKeys();
				otArray<otString> o2Keys = o2Obj.GetKeys();
				// Key counts must match. Each key of o1 is then looked up in both objects, and a
				// lookup that yields null makes the objects unequal.
				if (o1Keys.Length() != o2Keys.Length())
				{
					result = false;
				}
				else
				{
					// The loop stops at the first unequal pair, because result is part of its
					// condition.
					for (int i = 0; result && i < o1Keys.Length(); i++)
					{
						otString objKey = o1Keys.GetAt(i);
						IJsonValue objVal1 = o1Obj.GetValue(objKey.ToPlatformString());
						IJsonValue objVal2 = o2Obj.GetValue(objKey.ToPlatformString());
						if (objVal1 == null || objVal2 == null)
							result = false;
						result = (result && IsJsonObjectsEqual(objVal1, objVal2));
					}
				}
			}
			else if (o1Obj != null || o2Obj != null)
			{
				result = false;
			}
			// Arrays are checked only when neither value was an object.
			if (result && check5)
			{

				IJsonArray o1Arr = v1 as IJsonArray;
				IJsonArray o2Arr = v2 as IJsonArray;
				if (o1Arr != null && o2Arr != null)
				{
					check5 = false;
					if (o1Arr.Length() != o2Arr.Length())
					{
						result = false;
					}
					else
					{
						for (int i = 0; result && i < o1Arr.Length(); i++)
						{
							IJsonValue arrVal1 = o1Arr.GetValue(i);
							IJsonValue arrVal2 = o2Arr.GetValue(i);
							result = (result && IsJsonObjectsEqual(arrVal1, arrVal2));
						}
					}
				}
				else if (o1Arr != null || o2Arr != null)
				{
					result = false;
				}
			}
			// Reached only when neither value is an object or an array. Both are converted with
			// Stringify, and if only one of them yields text, the values are unequal.
			if (result && check5)
			{
				otString str1 = v1.Stringify();
				otString str2 = v2.Stringify();

				if (str1 != null && str2 != null)
				{
					result = (result && str1.Equals((string)str2, true));
				}
				else if (str1 != null || str2 != null)
				{
					result = false;
				}
			}
			return result;
		}
		#endregion
	}
}
