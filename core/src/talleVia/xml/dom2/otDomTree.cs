/*
 * Holds the root element of a parsed DOM tree, refusing a null root, and looks up a child named
 * "body" under that root through otXmlElement.GetFirstChildWithName.
 */
using core.talleVia.exception;
using core.talleVia.xml.sax2.nodes;
using core.talleVia.@file;
using core.talleVia.prideDexs;

namespace core.talleVia.xml.dom2
{
    internal class otDomTree : otObject
    {
        private void convHelper()
        {
        }

        /// <summary>
        /// Throwing here keeps mRoot non-null for both getters.
        /// </summary>
        public otDomTree(otXmlElement rootElement)
        {
            if (rootElement == null)
            {
                throw new otArgumentNullException("rootElement");
            }
            mRoot = rootElement;
        }

        public virtual otXmlElement GetRootElement()
        {
            return mRoot;
        }

        public virtual otXmlElement GetBodyElement()
        {
            return otXmlElement.GetFirstChildWithName(mRoot, "body");
        }

        private otXmlElement mRoot;
    };
}
