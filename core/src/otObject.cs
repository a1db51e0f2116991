/*
 * Base object for the ot types: on top of BindableBase it adds reference equality, a hash hook, a
 * notification handler and comparison plumbing. The .NET comparison entry points lead into either
 * Compare(object), which returns 0 here, or CompareToObject, which throws otIncomparableException
 * here. Subclasses that need ordering therefore override CompareToObject(other, attributeNameRef).
 * otObjectComparator adapts either a supplied IObjectComparator or the objects' own
 * CompareToObject to IComparer<T>.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using core.talleVia.types;
using core.talleVia.util;

namespace core
{
    namespace talleVia
    {
        namespace prideDexs
        {

            /// <summary>
            /// A generic object .
            /// </summary>
            /// <remarks>
            /// Based on Cocoa's Apples and Oranges.
            /// </remarks>
            internal class otObject : BindableBase, System.Collections.Generic.IComparer<otObject>, IComparable, IObject, otSortable, windows.IObject // from IObject hierarchy : otSortable, IObject<otObject> hierarchy: otCoding, otCopying, otEquals
            {
                protected long mHashedValue;

                string windows.IObject.ToOTString()
                {
                    return ToOTString();
                }

                internal class otObjectComparator<T> : System.Collections.Generic.IComparer<T> where T : IObject
                {
                    private readonly IObjectComparator<T> _coreComparator;

                    public otObjectComparator()
                    {
                    }

                    public otObjectComparator([NotNull] IObjectComparator<T> coreComparator)
                    {
                        if (coreComparator == null)
                        {
                            throw new ArgumentNullException("coreComparator");
                        }
                        _coreComparator = coreComparator;
                    }

                    /// <summary>
                    /// Uses the supplied comparator when there is one, and otherwise uses
                    /// x.CompareToObject(y) cast to int. GetComparer uses the parameterless
                    /// constructor, so its comparers always take the second path.
                    /// </summary>
                    public int Compare(T x, T y)
                    {
                        if (_coreComparator != null)
                        {
                            return _coreComparator.Compare(x, y);
                        }
                        return (int)x.CompareToObject(y);
                    }
                }

                /// <summary>
                /// Calls the virtual Compare(object), not CompareToObject, so in the base class
                /// this gives 0.
                /// </summary>
                int System.Collections.Generic.IComparer<otObject>.Compare(otObject x, otObject y)
                {
                    return x.Compare(y);
                }

                /// <summary>
                /// An argument that is not an otObject becomes null through the as cast before it
                /// is passed on.
                /// </summary>
                int IComparable.CompareTo(object obj)
                {
                    return (int)CompareToObject((otSortable)(obj as otObject));
                }

                internal static System.Collections.Generic.IComparer<T> GetComparer<T>() where T : IObject
                {
                    return new otObjectComparator<T>();
                }

                public virtual int Compare(object obj)
                {
                    return 0;
                }

                public virtual long CompareToObject(otSortable other)
                {
                    return CompareToObject(other, null);
                }

                /// <summary>
                /// True only when toObject is an otObject and no attribute name is given.
                /// </summary>
                public virtual bool CanCompare(otSortable toObject, string attributeNameRef)
                {
                    return toObject is otObject && attributeNameRef == null;
                }


                public virtual long CompareToObject(otSortable other, string attributeNameRef)
                {
                    throw new otIncomparableException(this.GetType().Name, null, null, attributeNameRef);
                }

                public virtual bool IsEqual(otObject _object)
                {
                    return this == _object;
                }

                /// <summary>
                /// An IObject that is not an otObject becomes null, so the result is false.
                /// </summary>
                public virtual bool IsEqual(IObject _object)
                {
                    otObject obj = _object as otObject;
                    return IsEqual(obj);
                }

                public virtual long CompareToObject(IObject _object)
                {
                    otObject obj = _object as otObject;
                    return CompareToObject((otSortable)obj);
                }

                public virtual void HandleNotification(otObject sender, string notificationName, otObject notificationData)
                {
                }

                /// <summary>
                /// Builds '#' followed by the char cast of GetHash(), which keeps its low 16 bits.
                /// </summary>
                public virtual otString ToOTString()
                {
                    otMutableString retval = otMutableString.CreateMutableString();
                    retval.Append('#');
                    retval.Append((char)GetHash());

                    return retval.ToOTString();
                }

                public virtual long GetHash()
                {
                    return GetHash(0);
                }

                /// <summary>
                /// initval does not affect the result; this returns GetHashCode widened to long.
                /// </summary>
                public virtual long GetHash(long initval)
                {
                    return GetHashCode();
                }
            }
        }
    }
}
