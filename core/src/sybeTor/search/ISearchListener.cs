/*
 * Base listener whose OnSearch hook, given a progress listener, does nothing.
 */
using core.talleVia.prideDexs;
using core.talleVia.util;

namespace core.sybeTor.search
{
    class ISearchListener : otObject
    {
        public ISearchListener()
        {

        }

        public virtual void OnSearch(otProgressListener l)
        {
        }
    }

}
