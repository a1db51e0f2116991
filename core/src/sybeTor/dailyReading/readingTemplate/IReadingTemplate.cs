/*
 * Declares the internal template contract. Metadata is returned as otString, while dates,
 * difficulty and revision are Int64. The days are reachable as one array or by index, and the
 * template also exposes its backing database. Because it extends IReadingTemplateObject, every
 * template also exposes its object id.
 */
using System;

using core.sybeTor.dailyReading.readingTemplateDay;
using core.talleVia.prideDexs;
using core.talleVia.types;
using Int64 = System.Int64;
using core.talleVia.util;

namespace core.sybeTor.dailyReading.readingTemplate
{
    interface IReadingTemplate : IReadingTemplateObject, talleVia.prideDexs.IObject
    {
        otString GetTitle();
        otString GetTitleAbbr();
        Int64 GetCategoryId();
        otString GetDescription();
        otString GetAuthor();
        otString GetSource();
        otString GetSourceContact();
        otString GetCopyright();
        Int64 GetDifficulty();
        otString GetTemplateType();
        Int64 GetStartDate();
        Int64 GetCreationDate();
        Int64 GetModifiedDate();
        Int64 GetRevisionNumber();
        Boolean IsBundled();
        Boolean CanDelete();
        Boolean Delete();
        /// <summary>
        /// Returns int while GetReadingTemplateDayAtIndex takes an Int64 index.
        /// </summary>
        int GetTotalNumDays();
		otArray<IReadingTemplateDay> GetReadingTemplateDays();
		IReadingTemplateDay GetReadingTemplateDayAtIndex(Int64 index);
		otReadingTemplateDatabase GetDatabase();
	}
}
