/*
 * Reflection and formatting helpers. They read instance property names out of lambda expressions,
 * write fields through FieldInfo, pair an as-cast with a success flag, cut character arrays at a
 * NUL, and log exceptions or render them with their whole inner-exception chain.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using core.talleVia.logging;

namespace core.pelmeTia
{
    /// <summary>
    /// Makes the debugger step over these helpers instead of into them.
    /// </summary>
    [DebuggerStepThrough]
    public static class MiscExtensionMethods
    {
        #region Common

        /// <summary>
        /// Returns the name of an instance property from a lambda such as () =&gt; this.Title,
        /// which gives "Title". It throws when the body is not a member access, when the member is
        /// a field, or when the property's getter is static.
        /// </summary>
        public static string GetPropertyName<T>(this Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression == null)
            {
                throw new ArgumentNullException("propertyExpression");
            }

            var memberExpression = propertyExpression.Body as MemberExpression;

            if (memberExpression == null)
            {
                throw new ArgumentException("", "propertyExpression");
            }

            PropertyInfo property = memberExpression.Member as PropertyInfo;

            if (property == null)
            {
                throw new ArgumentException("", "propertyExpression");
            }

            if (property.GetMethod.IsStatic)
            {
                throw new ArgumentException("", "propertyExpression");
            }

            return memberExpression.Member.Name;
        }

        /// <summary>
        /// Runs the same checks on a lambda over a parameter, such as x =&gt; x.Title. The obj
        /// argument is not read; it only lets the compiler infer TObject from an instance.
        /// </summary>
        public static string GetPropertyName<TObject, T>(this TObject obj, Expression<Func<TObject, T>> expression)
            where TObject : class
        {
            MemberExpression me = expression.Body as MemberExpression;

            if (me == null)
            {
                throw new ArgumentException("", "expression");
            }

            PropertyInfo pi = me.Member as PropertyInfo;
            if (pi == null)
            {
                throw new ArgumentException("", "expression");
            }

            if (pi.GetMethod.IsStatic)
            {
                throw new ArgumentException("", "expression");
            }

            return me.Member.Name;
        }

        /// <summary>
        /// Writes through reflection, so a field declared readonly can still be set after
        /// construction. The expression names the field, for example () =&gt; _owner, and obj is
        /// the instance whose field is written.
        /// </summary>
        public static void SetReadonlyField<T, TObject>(this TObject obj, Expression<Func<T>> fieldExpression, T value)
        where TObject : class
        {
            if(fieldExpression == null)
            {
                throw new ArgumentNullException("fieldExpression");
            }

            var memberExpression = fieldExpression.Body as MemberExpression;

            if (memberExpression == null)
            {
                throw new ArgumentException("", "fieldExpression");
            }

            FieldInfo field = memberExpression.Member as FieldInfo;

            if (field == null)
            {
                throw new ArgumentException("", "fieldExpression");
            }

            field.SetValue(obj, value);
        }

        /// <summary>
        /// Combines an as-cast with a test: value receives the cast result, which is null when obj
        /// is not a T, and the return value reports whether the cast succeeded.
        /// </summary>
        public static bool IsOfType<T>(this object obj, out T value)
            where T : class
        {
            T originalObj;

            return ((value = originalObj = obj as T) != null);
        }

        /// <summary>
        /// Keeps the characters up to the first NUL, so {'a','b','\0','c'} gives "ab"; an array
        /// with no NUL is copied whole.
        /// </summary>
        public static string GetStringFromNullTerminatedArray(this char[] array)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }

            return new string(array.TakeWhile(c => c != '\0').ToArray());
        }

        /// <summary>
        /// Hands the exception to the ILogger that is resolved from the IoC container on each call.
        /// </summary>
        public static void LogException(this Exception exception)
        {
            IoC.Get<ILogger>().LogException(exception);
        }

        /// <summary>
        /// Writes one block per exception, starting with the outer exception and following
        /// InnerException until it is null. Each block carries its own UTC time, type, message,
        /// source and stack trace.
        /// </summary>
        public static string ToFullString(this Exception exception)
        {
            using (var stringWriter = new StringWriter())
            {
                do
                {
                    stringWriter.WriteLine("----------------------------------------------------------------------------------------");
                    stringWriter.WriteLine("              CRASH DETAILS                                                             ");
                    stringWriter.WriteLine("----------------------------------------------------------------------------------------");
                    stringWriter.WriteLine("Time: {0}", DateTime.UtcNow);
                    stringWriter.WriteLine("Type: {0}", exception.GetType());
                    stringWriter.WriteLine("Message: {0}", exception.Message);
                    stringWriter.WriteLine("Source: {0}", exception.Source ?? "");
                    stringWriter.WriteLine("");
                    stringWriter.WriteLine("");
                    stringWriter.WriteLine("STACK TRACE:");
                    stringWriter.WriteLine("----------------------------------------------------------------------------------------");
                    stringWriter.WriteLine(exception.StackTrace ?? "");
                    stringWriter.WriteLine("----------------------------------------------------------------------------------------");
                    stringWriter.WriteLine("");
                    stringWriter.WriteLine("");

                    exception = exception.InnerException;
                }
                while (exception != null);

                return stringWriter.ToString();
            }
        }
        #endregion
    }
}
