using core.otData.managedData;

namespace core.sybeTor.annotations
{
    /// <summary>
    /// A fetch controller over the annotations table whose rows come out as annotations.
    /// </summary>
    public interface IAnnotationFetchController : IFetchController<IAnnotation>
    {
    }
}
