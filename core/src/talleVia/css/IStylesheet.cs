/*
 * A stylesheet that accepts CSS rules one at a time.
 */
using core.talleVia.prideDexs.windows;

namespace core.talleVia.css
{
    public interface IStylesheet
    {
        void AddRule (ICSSRule rule);
    }
}
