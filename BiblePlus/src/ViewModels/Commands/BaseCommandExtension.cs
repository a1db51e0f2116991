using System;
using System.Windows.Input;
using System.Windows.Markup;

namespace BiblePlus.ViewModels.Commands
{
	/// <summary>
	/// A XAML markup extension that lets a command be written inline. Each use in markup yields
	/// what the subclass's GetCommand returns.
	/// </summary>
	[MarkupExtensionReturnType(typeof(ICommand))]
	public abstract class BaseCommandExtension : MarkupExtension
	{
		protected abstract ICommand GetCommand();

		#region ProvideValue

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			// The service provider is not consulted.
			return GetCommand();
		}

		#endregion
	}
}
