/*
 * A base class for markup extensions that build their value with a factory passed to the
 * constructor, and a null factory is rejected at once. By default each ProvideValue call runs the
 * factory again. A subclass that sets SingleInstance gets the first object built back on every
 * later call to that extension instance.
 */
using JetBrains.Annotations;
using System;
using System.Windows.Markup;

namespace BiblePlus.Views.MarkupExtensions
{
    internal abstract class BaseMarkupExtension<T> : MarkupExtension where T : class
    {
        private readonly Func<T> _getNewExtension;
        private T _instance;

        protected bool SingleInstance { get; set; }

        protected BaseMarkupExtension([NotNull] Func<T> getNewExtension)
        {
            if (getNewExtension == null)
            {
                throw new ArgumentNullException(nameof(getNewExtension));
            }
            _getNewExtension = getNewExtension;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (!this.SingleInstance || this._instance == null)
            {
                this._instance = this._getNewExtension();
            }
            return this._instance;
        }
    }
}
