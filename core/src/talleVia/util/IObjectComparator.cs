/*
 * Compares two values of T and returns an int ordering.
 */
namespace core.talleVia.util
{
    internal interface IObjectComparator<T>
    {
        int Compare (T first, T second);
    }
}
