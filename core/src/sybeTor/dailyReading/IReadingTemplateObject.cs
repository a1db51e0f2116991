/*
 * Internal base for template objects, giving each an Int64 object id.
 */
using System;

namespace core.sybeTor.dailyReading
{
    interface IReadingTemplateObject : talleVia.prideDexs.IObject
    {
        Int64 GetObjectId();
    }
}
