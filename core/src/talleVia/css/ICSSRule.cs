/*
 * A CSS rule whose properties are set by name and value.
 */
namespace core.talleVia.css
{
    public interface ICSSRule
    {
        void SetProperty(string name, string value);
    }
}
