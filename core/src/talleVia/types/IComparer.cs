using core.talleVia.prideDexs;

namespace core.talleVia.types
{
    /// <summary>
    /// Orders two values of T; it is a separate type from
    /// System.Collections.Generic.IComparer&lt;T&gt;.
    /// </summary>
    internal interface IComparer<T> : IObject
    {
        int Compare (T left, T right);
    }
}
