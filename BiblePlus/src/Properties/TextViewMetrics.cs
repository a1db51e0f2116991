/*
 * Stores an optional margin and font size for one text view as a serializable data contract. Both
 * values stay null until they are set, and a null value is left out of the serialized output.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using core.talleVia.prideDexs;

namespace BiblePlus.Properties
{
   [DataContract]
   public class TextViewMetrics : BindableBase
   {
      [DataMember(EmitDefaultValue = false)]
      private double? _margin;

      [DataMember(EmitDefaultValue = false)]
      private double? _fontSize;

      public double? Margin
      {
         get { return _margin; }
         set { SetProperty(ref _margin, value); }
      }

      public double? FontSize
      {
         get { return _fontSize; }
         set { SetProperty(ref _fontSize, value); }
      }
   }
}
