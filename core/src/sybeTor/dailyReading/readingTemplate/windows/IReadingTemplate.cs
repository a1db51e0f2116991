/*
 * Public counterpart of the internal template. It exposes string title, short title and
 * description with change notifications, plus its days as a list, revision number and database.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace core.sybeTor.dailyReading.readingTemplate.windows
{
    public interface IReadingTemplate : core.talleVia.prideDexs.windows.IObject, INotifyPropertyChanged
    {
        IList<sybeTor.dailyReading.readingTemplateDay.windows.IReadingTemplateDay> GetDays();
        Int64 GetObjectId();
        String Title { get; }
        String ShortTitle { get; }
        String Description { get; }
        Int64 GetRevisionNumber();
        IReadingTemplateDatabase GetDatabase();
    }
}
