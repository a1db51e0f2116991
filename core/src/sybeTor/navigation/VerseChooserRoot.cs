/*
 * Builds the verse chooser's top level from the main EPUB resource's verse data, listing the
 * top-level book locations ordered by their group sort value.
 */
using core.sybeTor.library;
using core.sybeTor.location;
using core.sybeTor.navigation.verse;
using core.talleVia.util;
using System.Collections.Generic;
using System.Linq;

namespace core.sybeTor.navigation
{
	class VerseChooserRoot : ChooserRoot, IVerseChooserRoot
	{
		public override string Title
		{
			get { return "Verse Chooser"; }
		}

		public override ChooserType ChooserType
		{
			get { return ChooserType.Verse; }
		}

		internal VerseChooserRoot (otDocument doc) : base (doc){}

		internal override IList<IChooserItem> _getChildrenData()
		{
			var bInfo = coreDocument.GetMainEPubResource().GetVerseData();
			// A book without verse data gets an empty list rather than null.
			if (bInfo == null)
				return new IChooserItem[0];
			return bInfo.GetTopLevelBookLocations().OrderBy(l => l._groupSortValue).ToArray<IChooserItem>();
		}
	}

}
