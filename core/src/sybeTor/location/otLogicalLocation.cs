using core.talleVia.types;

namespace core.sybeTor.location
{
    /// <summary>
    /// Base for locations kept in logical terms instead of physical ones, such as search hits.
    /// </summary>
    abstract class otLogicalLocation : otDocumentLocation, ILogicalLocation
    {

        private void convHelper() // Helper method to assist in conversion from C++. This method does nothing.
        {
        }

        public otLogicalLocation(long productId) : base(productId)
        {
        }

    }
}
