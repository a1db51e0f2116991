using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using core.pelmeTia;
using core.talleVia.application;
using core.talleVia.application.windows;

namespace core
{
    namespace talleVia
    {
        namespace prideDexs
        {
            /// <summary>
            /// Declares our version of BindableBase, which implements INotifyPropertyChanged.
            /// At runtime we dispatch PropertyChanged event on the main thread.
            /// </summary>
            /// <remarks>
            /// Taken from the msdn article Developing a Model-View-ViewModel (MVVM) Framework.
            /// </remarks>
            [System.Runtime.Serialization.DataContract]
            public class BindableBase : INotifyPropertyChanged
            {
                /// <summary>
                /// Resolved on first use rather than at type load. An ICoreDispatcher must be
                /// registered before the first property change that has a listener.
                /// </summary>
                private static readonly Lazy<ICoreDispatcher> CoreDispatcher = new Lazy<ICoreDispatcher>(IoC.Get<ICoreDispatcher>);

                public event PropertyChangedEventHandler PropertyChanged;

                /// <summary>
                /// Assigns the new value and raises PropertyChanged only when it differs under the
                /// default equality for T. Returns whether it changed. CallerMemberName fills in
                /// the calling property's name.
                /// </summary>
                protected bool SetProperty<T>(ref T originalValue, T newValue, [CallerMemberName] string propertyName = null)
                {
                    bool ret;

                    if (!EqualityComparer<T>.Default.Equals(originalValue, newValue))
                    {
                        originalValue = newValue;
                        RaisePropertyChanged(propertyName);
                        ret = true;
                    }
                    else
                    {
                        ret = false;
                    }

                    return ret;
                }

                protected bool SetProperty<T>(ref T originalValue, T newValue, Expression<Func<T>> propertyExpression)
                {
                    return SetProperty(ref originalValue, newValue, propertyExpression.GetPropertyName());
                }

                protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
                {
                    string propertyName = propertyExpression.GetPropertyName();

                    if (propertyName != null)
                    {
                        _raisePropertyChanged(propertyName);
                    }
                }

                protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
                {
                    _raisePropertyChanged(propertyName);
                }

                private void _raisePropertyChanged(string propertyName)
                {
                    // Copies the delegate first, so a listener removed on another thread between
                    // the check and the call cannot leave a null to invoke.
                    PropertyChangedEventHandler handler = PropertyChanged;
                    if (handler != null)
                    {
                        // The event is queued on the dispatcher rather than raised inline.
                        // Handlers therefore run later and may see values set after this change.
                        CoreDispatcher.Value.RunAsync(() => handler(this, new PropertyChangedEventArgs(propertyName)));
                    }
                }

                /// <summary>
                /// Used to raise property changed when working with properties on other objects that don't derive from BindableBase
                /// </summary>
                /// <param name="context">this</param>
                /// <param name="expression">names the property of the object we are raising the property changed on with the type of the containing object as the first value</param>
                /// <typeparam name="TObject">The type of the object that is changing</typeparam>
                /// <typeparam name="TProp">The type of the property that is changing</typeparam>
                public static void RaiseChanged<TObject, TProp>(TObject context, Expression<Func<TObject, TProp>> expression) where TObject : BindableBase
                {
                    // The expression must be a plain access of an instance property, e.g. x =>
                    // x.Title. A field, a method call or a static property throws
                    // ArgumentException.
                    MemberExpression memberExpression = ((LambdaExpression)expression).Body as MemberExpression;

                    if (memberExpression == null)
                    {
                        throw new ArgumentException(string.Empty, "expression");
                    }

                    PropertyInfo propertyInfo = memberExpression.Member as PropertyInfo;
                    if (propertyInfo == null)
                    {
                        throw new ArgumentException(string.Empty, "expression");
                    }

                    if (propertyInfo.GetMethod.IsStatic)
                    {
                        throw new ArgumentException(string.Empty, "expression");
                    }

                    context.RaisePropertyChanged(memberExpression.Member.Name);
                }
            }
        }
    }
}
