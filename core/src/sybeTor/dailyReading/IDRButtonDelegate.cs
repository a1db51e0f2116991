/*
 * Internal callback with one parameterless notification method, ButtonPressed.
 */
namespace core.sybeTor.dailyReading
{
    internal interface IDRButtonDelegate : talleVia.prideDexs.IObject
    {

        void ButtonPressed();
    }
}
