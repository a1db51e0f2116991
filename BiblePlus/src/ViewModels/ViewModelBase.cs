/*
 * Base for view models. It raises property-change notifications through the dispatcher, and it can
 * capture a view model into a serializable state object and rebuild it later. CreateState makes a
 * ViewModelState<T> whose SaveState copies the scroll offset and records a type key: the
 * DataContract name of the view model's class, or else its full type name. BuildObject later
 * resolves that key back to a type, gets an instance from IoC or from Activator, and calls
 * LoadState to copy the fields back. The abstract ViewModelState gathers its known types by
 * reflection so the serializer can handle its derived state classes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using BiblePlus.Utils;
using core;
using core.pelmeTia;
using JetBrains.Annotations;

namespace BiblePlus.ViewModels
{
    [DataContract]
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// This backing field is shared with ViewModelState&lt;T&gt;, which reads and writes it
        /// directly, so saving and loading raise no change notification.
        /// </summary>
        private double _savedVerticalOffset;
        public double SavedVerticalOffset
        {
            get => _savedVerticalOffset;
            set => SetProperty(ref _savedVerticalOffset, value);
        }

        /// <summary>
        /// The base ignores forPopout and delegates to the parameterless overload; derived classes
        /// may override it to build a different state.
        /// </summary>
        public virtual Task<ViewModelState> CreateState(bool forPopout)
        {
            return CreateState();
        }
        /// <summary>
        /// The base state saves only the common fields; derived view models override this to return
        /// their own state subclass.
        /// </summary>
        public virtual async Task<ViewModelState> CreateState()
        {
            var state = new ViewModelState<ViewModelBase>();
            await state.SaveState(this);

            return state;
        }

        /// <summary>
        /// The fixed Name makes the serialized contract name independent of the CLR class name.
        /// </summary>
        [DataContract(Name="E0B1B134-553D-4D69-8E45-3C396604EAC7")]
        [KnownType(nameof(GetKnownTypes))]
        public abstract class ViewModelState
        {
            public abstract Task<object> BuildObject();

            /// <summary>
            /// This is computed once, thread-safely, on first use. It scans this assembly for every
            /// subclass of ViewModelState, expands their KnownType attributes into types, adds
            /// ViewModelState[] so arrays of states serialize, and removes duplicates.
            /// </summary>
            private static readonly Lazy<Type[]> KnownTypes = new Lazy<Type[]>(() =>
            {
                var baseType = typeof(ViewModelState).GetTypeInfo();
                return baseType.Assembly.DefinedTypes
                    .Where(t => t != baseType && baseType.IsAssignableFrom(t))
                    .SelectMany(t => t.GetCustomAttributes(typeof(KnownTypeAttribute), false).Cast<KnownTypeAttribute>()
                        .SelectMany(kt =>
                        {
                            // A KnownType that names a method is resolved by calling the first
                            // static, parameterless method of that name declared on the type. If
                            // no such method exists, or it returns no Type[], the attribute
                            // contributes nothing.
                            if (kt.MethodName != null)
                                return t.GetDeclaredMethods(kt.MethodName).FirstOrDefault(m => m.IsStatic && m.GetParameters().Length == 0)
                                    ?.Invoke(null, null) as Type[] ?? new Type[0];
                            return new[] { kt.Type };
                        }
                    ))
                    .Concat(new[] { typeof(ViewModelState[]) })
                    .Distinct().ToArray();
            }, LazyThreadSafetyMode.ExecutionAndPublication);

            /// <summary>
            /// The KnownType attribute above names this method; the serializer calls it and gets
            /// the cached array.
            /// </summary>
            private static Type[] GetKnownTypes()
            {
                return KnownTypes.Value;
            }
        }


        /// <summary>
        /// This is the generic state for a view model of type T.
        /// ViewModelState&lt;ViewModelBase&gt; is registered as a known type so that a base-level
        /// state can round-trip.
        /// </summary>
        [DataContract(Name = "E7C1132E-E488-440E-96E1-7FFCAFE85AED")]
        [KnownType(typeof(ViewModelState<ViewModelBase>))]
        public class ViewModelState<T> : ViewModelState where T : ViewModelBase
        {
            /// <summary>
            /// BuildObject uses this key to find the view model type again.
            /// </summary>
            [DataMember]
            private string _sourceTypeName;

            [DataMember]
            private double _savedVerticalOffset;

            public virtual async Task LoadState(T vm)
            {
                vm._savedVerticalOffset = _savedVerticalOffset;
            }

            public virtual async Task SaveState(T vm)
            {
                _savedVerticalOffset = vm._savedVerticalOffset;

                var type = vm.GetType().GetTypeInfo();
                var dataContractAttribute = type.GetCustomAttribute<DataContractAttribute>();
                // The DataContract name is preferred, so a view model class that carries one is
                // still found by that name after its CLR name changes; otherwise the
                // namespace-qualified type name is stored.
                _sourceTypeName = dataContractAttribute?.Name ?? type.FullName;
            }

            public override async Task<object> BuildObject()
            {
                var baseType = typeof(ViewModelBase).GetTypeInfo();
                // The first search looks for any type in T's assembly whose DataContract name
                // equals the stored key and that derives from ViewModelBase.
                var type = typeof(T).GetTypeInfo().Assembly.DefinedTypes.FirstOrDefault(
                    t => t.GetCustomAttribute<DataContractAttribute>() is DataContractAttribute contract
                         && contract.Name == _sourceTypeName && baseType.IsAssignableFrom(t));
                if (type == null)
                {
                    // This is the fallback for keys stored as full type names. Type.GetType
                    // without an assembly qualifier searches only the calling assembly and the
                    // core library.
                    var t = Type.GetType(_sourceTypeName);
                    if (t != null)
                        type = t.GetTypeInfo();
                }
                if (type == null)
                    return null;


                object item;
                try
                {
                    // IoC is tried first. If it throws, a parameterless constructor is used, and
                    // if that fails too the result is null.
                    item = IoC.Get(type.AsType());
                }
                catch (Exception)
                {
                    try
                    {
                        item = Activator.CreateInstance(type.AsType());
                    }
                    catch
                    {
                        return null;
                    }
                }
                // An instance that is not a T yields null instead of a half-loaded object.
                var vm = item as T;
                if (vm == null)
                    return null;

                try
                {
                    // Failures while loading are logged and swallowed, so callers get null rather
                    // than an exception.
                    await LoadState(vm);

                    return vm;
                }
                catch (Exception ex)
                {
                    ex.LogException();
                    return null;
                }
            }
        }

        /// <summary>
        /// This overload takes the property name from a lambda such as () =&gt; Title instead of
        /// from the caller's member name.
        /// </summary>
        protected bool SetProperty<T>(
            ref T originalValue, T newValue, System.Linq.Expressions.Expression<System.Func<T>> propertyExpression)
        {
            return SetProperty(ref originalValue, newValue, propertyExpression.GetPropertyName());
        }

        protected bool SetProperty<T>(ref T originalValue, T newValue, [CallerMemberName] string propertyName = null)
        {
            // When the values are equal under the default comparer, the field is left untouched,
            // no event is raised, and the method returns false.
            if (EqualityComparer<T>.Default.Equals(originalValue, newValue))
                return false;

            originalValue = newValue;
            OnPropertyChanged(propertyName);

            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            // The handler is copied to a local before the null check. The call is handed to
            // IDispatcher.InvokeAsync without awaiting, so this method does not wait for
            // subscribers to run.
            if (handler != null)
                IoC.Get<IDispatcher>().InvokeAsync(
                    () => handler.Invoke(this, new PropertyChangedEventArgs(propertyName)));
        }

        protected void OnPropertyChanged<T>(System.Linq.Expressions.Expression<System.Func<T>> propertyExpression)
        {
            OnPropertyChanged(propertyExpression.GetPropertyName());
        }
    }
}
