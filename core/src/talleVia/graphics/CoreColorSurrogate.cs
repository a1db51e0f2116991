/*
 * Holds the four channel bytes of an IColor in data-contract fields so a color can be serialized,
 * and builds an IColor again from those bytes whenever Value is read.
 */
namespace core.talleVia.graphics {
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.Serialization;

  [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2235:Mark all members as serializable") // because field initialisers are not allowed
    , DataContract]
  public class CoreColorSurrogate {

    [DataMember]
    private readonly byte _a;

    [DataMember]
    private readonly byte _r;

    [DataMember]
    private readonly byte _g;

    [DataMember]
    private readonly byte _b;


    public CoreColorSurrogate(IColor color) {
      _a = color.A;
      _r = color.R;
      _g = color.G;
      _b = color.B;
    }


    /// <summary>
    /// Each read asks IoC.Get for an IColor and then overwrites its A, R, G and B with the stored
    /// bytes.
    /// </summary>
    public IColor Value {
      get {
        IColor color = IoC.Get<IColor>();
        color.A = _a;
        color.R = _r;
        color.G = _g;
        color.B = _b;
        return color;
      }
    }

  }
}
