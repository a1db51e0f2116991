using System;
using System.Linq;
using System.Reflection;
using JetBrains.Annotations;

namespace BiblePlus.Utils
{
    /// <summary>
    /// A simple list which can call an Action handler for a given type using a single Execute method.
    /// Useful for effeciently executing actions against a variety of (potentially unknown) types, without
    /// risk of stack overflow and unnecessary switch statements.
    /// </summary>
    /// <typeparam name="TIn">The parent that defines the input param type.</typeparam>
    /// <typeparam name="TAction">The action assigned to the type, defining the return type.</typeparam>
    public class JumpTableBase<TIn, TAction>
        where TIn : class
    {
        /// <summary>
        /// Kept in registration order; lookup scans from the end, so order decides which handler
        /// wins.
        /// </summary>
        [NotNull]
        private readonly System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<Type, TAction>> _jumpList = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<Type, TAction>>();

        protected JumpTableBase()
        {
        }

        /// <summary>
        /// Register this type to the action. 
        /// </summary>
        protected void AddHandler<T>([NotNull] TAction handler)
            where T : TIn
        {
            _jumpList.Add(new System.Collections.Generic.KeyValuePair<Type, TAction>(typeof(T), handler));
        }

        /// <summary>
        /// Finds the most recently registered handler whose type is assignable from the given type.
        /// </summary>
        /// <param name="type">The type to find a handler for.</param>
        /// <param name="handler">The handler found, or the default value.</param>
        /// <returns>A bool, indicating whether or not a handler was found.</returns>
        protected bool TryGetHandler([NotNull] Type type, out TAction handler)
        {
            // Matches by assignability, so a handler for a base type or interface also serves
            // derived types. If Animal and then Dog are registered, a Dog gets the Dog handler. If
            // Dog and then Animal are registered, the Animal handler wins for a Dog too.
            var match = _jumpList
                .LastOrDefault(kv => kv.Key.GetTypeInfo().IsAssignableFrom(type.GetTypeInfo()));

            // With no match, the default pair has a null Value, so false is returned.
            handler = match.Value;
            return !Equals(handler, default(TAction));
        }
    }

    public class JumpTable<TIn, TOut>
        : JumpTableBase<TIn, Func<TIn, TOut>> where TIn : class
    {
        /// <summary>
        /// Execute the action assigned to this object's type.
        /// </summary>
        /// <param name="item">The object to find the type handler for and execute.</param>
        [CanBeNull]
        public TOut Execute([NotNull] TIn item)
        {
            if (item == null) throw new ArgumentNullException("item");

            Func<TIn, TOut> handler;
            // Returns default(TOut) when no handler covers the item's runtime type.
            return TryGetHandler(item.GetType(), out handler) ? handler(item) : default(TOut);
        }

        public void AddHandler<T>([NotNull] Func<T, TOut> handler) where T : TIn
        {
            // The cast cannot fail here, because this handler is only chosen when T is assignable
            // from the item's type.
            base.AddHandler<T>(x => handler((T) x));
        }
    }


    public class JumpTable<TIn1, TIn2, TOut>
        : JumpTableBase<TIn1, Func<TIn1, TIn2, TOut>> where TIn1 : class
    {
        [CanBeNull]
        public TOut Execute([NotNull] TIn1 item, [NotNull] TIn2 param1)
        {
            if (item == null) throw new ArgumentNullException("item");
            if (param1 == null) throw new ArgumentNullException("param1");

            Func<TIn1, TIn2, TOut> handler;
            // Only the first argument's type selects the handler. The second is cast to T2 inside
            // the wrapper and throws if it is not a T2.
            return TryGetHandler(item.GetType(), out handler)
                ? handler(item, param1) : default(TOut);
        }

        public void AddHandler<T1, T2>([NotNull] Func<T1, T2, TOut> handler)
            where T1 : TIn1 where T2 : TIn2
        {
            AddHandler<T1>((x, p) => handler((T1) x, (T2) p));
        }
    }
}
