/*
 * Backs a screen for creating a new highlighter. The user edits an unsaved HighlighterProxy.
 * Saving asks the annotation manager for a real highlighter, copies the proxy's values onto it and
 * persists it. Because the proxy is a data-contract object, CreateState can capture it in a
 * CreateHighlighterViewModelState, and LoadState can put it back into the get-only Highlighter
 * property, so an in-progress edit survives a state save and restore.
 */
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows.Input;
using core;
using core.talleVia.graphics;
using JetBrains.Annotations;
using Microsoft.Practices.Prism.Commands;
using StructureMap;
using BiblePlus.ViewModels.Navigation;
using core.sybeTor.annotations;
using core.sybeTor.library;
using core.sybeTor.search;
using core.pelmeTia;
using core.talleVia.prideDexs;

namespace BiblePlus.ViewModels.MyStuff
{
	[DataContract(Name = "DC8502D8-40DF-4FDC-96B2-34B7D24045E4")]
	public class CreateHighlighterViewModel : NavigableViewModelBase
	{
		#region Constants and Read-Only Fields

		private readonly DelegateCommand _saveCommand;
		private readonly IAnnotationManager _manager;

		#endregion

		#region Constructors and Destructors

		public CreateHighlighterViewModel ([NotNull] IAnnotationManager manager)
		{
			if (manager == null) {
				throw new ArgumentNullException ("manager");
			}

			_manager = manager;
			_saveCommand = new DelegateCommand (OnSave);

			// Each new screen starts with a fresh proxy holding the defaults; LoadState may later
			// replace it with a saved one.
			Highlighter = new HighlighterProxy ();
		}

		#endregion

		#region Public Properties

		public IBrush Highlighter { get; }

		public ICommand SaveCommand
		{
			get { return _saveCommand; }
		}

		#endregion
        
		#region Private Methods

		private async void OnSave ()
		{
			var proxy = Highlighter;

			// The manager receives only the name; the other properties are copied afterwards and
			// persisted by the single SaveAsync call.
			var hilitr = await _manager.CreateHighlighterAsync (proxy.Name);
			if (hilitr != null) {
				hilitr.Name = proxy.Name;
				hilitr.Color = proxy.Color;
				hilitr.Intensity = proxy.Intensity;
				hilitr.BrushType = proxy.BrushType;
				hilitr.Thickness = proxy.Thickness;
				await hilitr.SaveAsync ();
			}

			// Runs after a null result too, so the screen closes either way.
			PopOrRequestClose ();
		}

		#endregion
        
		#region State & Memento

		public override async Task<ViewModelState> CreateState ()
		{
			var state = new CreateHighlighterViewModelState<CreateHighlighterViewModel> ();
			await state.SaveState (this);

			return state;
		}

		[DataContract]
		[KnownType(typeof(BrushType))]
		public class HighlighterProxy : BindableBase , IBrush
		{
			#region Constants and Read-Only Fields

			/// <summary>
			/// Each new proxy starts by referencing the one shared DefaultColor instance; assigning
			/// Color replaces the reference rather than changing that instance.
			/// </summary>
			[DataMember]
			private IColor _color = DefaultColor;

			private static readonly IColor DefaultColor;
			[DataMember]
			private long _intensity = 10;

			[DataMember]
			private string _name;
			[DataMember]
			private BrushType _brushType;

			[DataMember]
			private int _thickness = 1;

			#endregion

			#region Constructors and Destructors

            /// <summary>
            /// Runs once before the first proxy is built, so the _color initializer sees the
            /// configured colour: alpha, red and green at 255 and blue at 0.
            /// </summary>
            static HighlighterProxy()
            {
                var color = IoC.Get<IColor>();
                DefaultColor = color;
                color.A = 255;
                color.R = 255;
                color.G = 255;
                color.B = 0;
            }

			#endregion
            
			#region Public Properties

			public long Intensity
			{
				get { return _intensity; }

				set { SetProperty (ref _intensity, value); }
			}

			public string Name
			{
				get { return _name; }

				set { SetProperty (ref _name, value); }
			}

			public IColor Color
			{
				get { return _color; }

				set { SetProperty (ref _color, value); }
			}

			public BrushType BrushType
			{
				get { return _brushType; }

				set { SetProperty (ref _brushType, value); }
			}

			public int Thickness
			{
				get { return _thickness; }

				set { SetProperty (ref _thickness, value); }
			}

			#endregion
		}

		[DataContract (Name = "E498239D-CD81-41E3-A9A1-F990DACDAD36")]
		[KnownType (typeof(CreateHighlighterViewModelState<CreateHighlighterViewModel>))]
		[KnownType (typeof(HighlighterProxy))]
		public class CreateHighlighterViewModelState<T> : ViewModelState<T>
				where T : CreateHighlighterViewModel
		{
			#region Constants and Read-Only Fields

			[DataMember]
			private HighlighterProxy _proxy;

			#endregion

			#region Public Methods

			public override async Task LoadState (T vm)
			{
				await base.LoadState (vm);

				// A missing proxy leaves the one the constructor created; otherwise
				// SetReadonlyField is used because Highlighter has no setter.
				if (_proxy != null) {
					vm.SetReadonlyField (() => vm.Highlighter, (IBrush) _proxy);
				}
			}

			public override async Task SaveState (T vm)
			{
				await base.SaveState (vm);

				// The cast yields null if Highlighter holds any other IBrush, and LoadState then
				// keeps the constructor's proxy.
				_proxy = vm.Highlighter as HighlighterProxy;
			}

			#endregion
		}

		#endregion
    }
}
