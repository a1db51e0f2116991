/*
 * Lets an item carry an integer index that others can read and set.
 */
namespace core.otData.managedData.util
{
    internal interface IManagedIterableData
    {
        int GetIndex ();

        void SetIndex (int index);
    }
}
