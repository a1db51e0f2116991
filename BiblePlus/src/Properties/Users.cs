/*
 * Keeps a list of per-customer UserSettingsData and serializes it as XML through IXmlSerializable.
 * WriteXml writes each entry with one shared DataContractSerializer, and ReadXml reads consecutive
 * UserSettingsData elements back into the list. The nested Surrogate replaces GridLength, IColor
 * and IRCImageLocation values with serializable surrogate classes on write and turns them back
 * into the real values on read. GetOrCreate finds settings by customer id and adds a fresh entry
 * when none exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using core.talleVia.graphics;
using core.pelteTo.location;

namespace BiblePlus.Properties
{
   /// <summary>
   /// The complete collection of application user settings.
   /// </summary>
   public class Users : IXmlSerializable, IEnumerable<UserSettingsData>
   {
      /// <summary>
      /// Static, so reads and writes share one instance. The three surrogate classes are registered
      /// as known types. At most Int16.MaxValue (32767) objects are allowed per graph, extension
      /// data is kept, object references are not preserved, and the Surrogate instance handles the
      /// type swaps.
      /// </summary>
      private static readonly DataContractSerializer Serializer = new DataContractSerializer(
         typeof(UserSettingsData),
         new[] {
            typeof(Surrogate.GridLengthSurrogate),
            typeof(CoreColorSurrogate),
            typeof(RCImageLocationSurrogate)
         },
         Int16.MaxValue,
         false,
         false,
         new Surrogate());

      /// <summary>
      /// Entries are written in insertion order, and reads append in file order.
      /// </summary>
      private readonly List<UserSettingsData> _users = new List<UserSettingsData>();

      /// <summary>
      /// Gets the <see cref="UserSettingsData"/> for <paramref name="customer"/> from the Data. If none 
      /// exist of that kind, it will be created (but _not_ automatically persisted).
      /// </summary>
      public UserSettingsData GetOrCreate(long customer)
      {
         // Only the first entry with a matching id is returned, so later duplicates read from a
         // file are never reached.
         UserSettingsData userData = _users.FirstOrDefault(us => us.CustomerId == customer);
         // The new entry has all default settings and stays only in memory until WriteXml runs.
         if (userData == null)
            _users.Add(userData = new UserSettingsData { CustomerId = customer });
         return userData;
      }

      public XmlSchema GetSchema()
      {
         return null;
      }

      public void ReadXml(XmlReader reader)
      {
         // This must be captured before ReadStartElement moves the reader. An empty wrapper
         // element has no end tag, so calling ReadEndElement on it would fail; returning early
         // avoids that.
         bool isEmpty = reader.IsEmptyElement;
         reader.ReadStartElement();
         if (isEmpty)
            return;
         // The loop stops at the first node that is not a UserSettingsData start element, and then
         // ReadEndElement consumes the closing wrapper tag.
         while (Serializer.IsStartObject(reader))
            _users.Add((UserSettingsData)Serializer.ReadObject(reader));
         reader.ReadEndElement();
      }

      public void WriteXml(XmlWriter writer)
      {
         // The caller has already written the wrapper element, so each entry becomes a sibling
         // child element inside it.
         foreach (UserSettingsData data in _users)
            Serializer.WriteObject(writer, data);
      }

      public IEnumerator<UserSettingsData> GetEnumerator()
      {
         return _users.GetEnumerator();
      }
      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
      {
         return GetEnumerator();
      }

      /// <summary>
      /// Serialization surrogate for those types we do not care about serializing (where a
      /// serializer already exists). We are only taking care of those things that do not yet
      /// have XML serializers (and also only forward translations becauase we do not load
      /// types from the settings file).
      /// </summary>
      public class Surrogate : IDataContractSurrogate
      {
         /// <summary>
         /// IsAssignableFrom maps any implementation of IColor or IRCImageLocation to the matching
         /// surrogate, not just one exact type.
         /// </summary>
         public Type GetDataContractType(Type type)
         {
            if (type == typeof(GridLength))
               return typeof(GridLengthSurrogate);
            if (typeof(IColor).IsAssignableFrom(type))
               return typeof(CoreColorSurrogate);
            if (typeof(IRCImageLocation).IsAssignableFrom(type))
               return typeof(RCImageLocationSurrogate);
            return type;
         }

         /// <summary>
         /// For example, a 200-pixel GridLength becomes a GridLengthSurrogate that holds the string
         /// "200". Values of any other type pass through unchanged.
         /// </summary>
         public object GetObjectToSerialize(object obj, Type targetType)
         {
            if (obj is GridLength)
               return new GridLengthSurrogate((GridLength)obj);
            var col = obj as IColor;
            if (col != null)
               return new CoreColorSurrogate(col);
            var rci = obj as IRCImageLocation;
            if (rci != null)
               return new RCImageLocationSurrogate(rci);
            return obj;
         }

         /// <summary>
         /// This reverses GetObjectToSerialize by unwrapping each surrogate into the value it
         /// holds.
         /// </summary>
         public object GetDeserializedObject(object obj, Type targetType)
         {
            var gridLength = obj as GridLengthSurrogate;
            if (gridLength != null)
               return gridLength.Value;
            var col = obj as CoreColorSurrogate;
            if (col != null)
               return col.Value;
            var rci = obj as RCImageLocationSurrogate;
            if (rci != null)
               return rci.Value;
            return obj;
         }

         /// <summary>
         /// This and the hooks below serve schema export and import only. Each one throws
         /// NotSupportedException, so the surrogate supports object serialization but not schema
         /// generation.
         /// </summary>
         public object GetCustomDataToExport(System.Reflection.MemberInfo memberInfo, Type dataContractType)
         {
            throw new NotSupportedException();
         }

         public object GetCustomDataToExport(Type clrType, Type dataContractType)
         {
            throw new NotSupportedException();
         }

         public void GetKnownCustomDataTypes(System.Collections.ObjectModel.Collection<Type> customDataTypes)
         {
            throw new NotSupportedException();
         }

         public Type GetReferencedTypeOnImport(string typeName, string typeNamespace, object customData)
         {
            throw new NotSupportedException();
         }

         public System.CodeDom.CodeTypeDeclaration ProcessImportedType(System.CodeDom.CodeTypeDeclaration typeDeclaration, System.CodeDom.CodeCompileUnit compileUnit)
         {
            throw new NotSupportedException();
         }

         [DataContract]
         public class GridLengthSurrogate
         {
            /// <summary>
            /// One converter is shared by every surrogate for both directions.
            /// </summary>
            private static readonly GridLengthConverter GridLengthConverter = new GridLengthConverter();

            [DataMember]
            private readonly string _value;

            public GridLengthSurrogate(GridLength length)
            {
               // The converter produces text such as "Auto", "7*" or "200", which is stored in
               // place of the struct.
               _value = (string)GridLengthConverter.ConvertTo(length, typeof(string));
            }

            public GridLength Value
            {
               get
               {
                  object obj = GridLengthConverter.ConvertFrom(_value);
                  // A null conversion result falls back to a default-constructed GridLength
                  // instead of failing the unboxing cast.
                  return obj == null ? new GridLength() : (GridLength)obj;
               }
            }
         }
      }
   }
}
