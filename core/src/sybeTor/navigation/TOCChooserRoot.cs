/*
 * Builds the table-of-contents chooser tree from the main EPUB resource's TOC navigation node. The
 * root fetches that node once and caches it. Each level then becomes one chooser item per row. An
 * item whose row has a nested node expands into the next level, while a leaf row navigates to its
 * location.
 */
using core.sybeTor.ePub;
using core.sybeTor.ePub.util;
using core.sybeTor.library;
using core.talleVia.types;
using core.talleVia.util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace core.sybeTor.navigation
{
	class TOCChooserRoot : ChooserRoot, ITOCChooserRoot
	{
		private IDocumentNavigationNode _controller;

		public override string Title
		{
			get { return "Table of Contents"; }
		}

		public override ChooserType ChooserType
		{
			get { return ChooserType.Contents; }
		}

		internal TOCChooserRoot (otDocument doc) : base (doc){}

		internal override IList<IChooserItem> _getChildrenData()
		{
			// Cached after the first call, so later child requests reuse the same navigation node.
			if (_controller == null)
			{
				var mainResource = coreDocument.GetMainEPubResource ();
				_controller = mainResource.GetTOCNavigation();
			}
			return TOCChooserItem._buildListFromNavController(this.Document, _controller, this);
		}
	}

	class TOCChooserItem : ChooserItem
	{
		private readonly int _tocIndex;
		private readonly IDocumentNavigationNode _tocController;

		private TOCChooserItem(otDocument doc, int index, IDocumentNavigationNode controller) : base(doc) 
		{
			_tocIndex = index;
			_tocController = controller;
		}

		public override core.sybeTor.location.IDocumentLocation GetLocation() 
		{
			return this._tocController.GetLocationForRow(this._tocIndex);
		}

		internal static IList<IChooserItem> _buildListFromNavController(otDocument doc, 
			IDocumentNavigationNode navController, IChooserItem parent)
		{
			var rows = navController.GetNumberOfRows();
			// Creates one item per row, from 0 to the row count minus one. Each item keeps the
			// node and its row index, so its location and children are looked up lazily from that
			// node.
			return Enumerable.Range(0, rows).Select(i =>
			{
				var title = navController.GetTitleForRow(i);
				return new TOCChooserItem(doc, i, navController ) {
					Title = (string)title, Group = string.Empty, _parent = parent,
				};
			}).ToArray<IChooserItem>();
		}

		public override bool ShouldNavigate()
		{
			// Only leaf rows navigate; a row with a nested node expands instead.
			return !this._tocController.HasNodeForRow(this._tocIndex);
		}

		protected override IList<IChooserItem> _getChildrenData()
		{
			var child = this._tocController.GetNodeForRow(this._tocIndex);
			return _buildListFromNavController(this.Document, child, this);
		}

		public override string getTitleForLocation()
		{
			return this.Title;
		}
	}

}
