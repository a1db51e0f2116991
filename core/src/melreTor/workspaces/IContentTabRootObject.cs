/*
 * Describes the object behind a content tab: its tab name, integer flags, the notifications that
 * update its data, and conversion to and from a data string.
 */
using core.talleVia.types;
using core.talleVia.util;

namespace core.melreTor.workspaces
{
    internal interface IContentTabRootObject
    {
        otArray<otString> GetNotificationsWhichUpdateData();
        otString GetNameForContentTab();
        int GetContentFlags();
        otString GetDataStringForContentTab();
        void InitFromDataString(otString dataString);
    }
}
