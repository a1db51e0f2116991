/*
 * Names the group of each item in a plans list. Reading plans get "Reading Plans In Progress",
 * templates get "Start A Plan", and any other item gets an empty name; every name is passed
 * through the localization service.
 */
using core;
using core.sybeTor.dailyReading;
using core.sybeTor.dailyReading.readingTemplate.windows;
using core.melreTor;
using System;
using System.ComponentModel;

namespace BiblePlus.ViewModels.MyStuff.DailyReading
{
	public class PlansListTypeGroupDescription : GroupDescription
	{
		public PlansListTypeGroupDescription()
		{
		}

		public override object GroupNameFromItem(object item, int level, System.Globalization.CultureInfo culture)
		{
			return IoC.Get<ILocalization>().Localize(_groupName(item));
		}

		private string _groupName(object item)
		{
			// The plan check comes first, so an object that implements both interfaces lands in
			// the in-progress group.
			if (item is IReadingPlan)
			{
				return "Reading Plans In Progress";
			}
			if (item is IReadingTemplate)
			{
				return "Start A Plan";
			}
			return String.Empty;
		}
	}
}
