/*
 * Reads theme colors from melreTorSettings by id, with a null fallback.
 */
using core.talleVia.graphics;
using core.talleVia.prideDexs;

namespace core.melreTor.readerSettings {
internal class otColorThemer : otObject {

	private void convHelper() {
	}

	public otColorThemer() {}

	public static otColorThemer CreateColorThemer() {
		return new otColorThemer();
	}
	
	public virtual otColor GetColorForId(int id) {
		return melreTorSettings.Instance().GetColorForId(id, null);
	}
	
	public virtual bool IsUsingDefaultColorTheme() {
		// An unset value defaults to 0, so an unset setting counts as the default theme.
		return melreTorSettings.Instance().GetInt16ForId(1327, (short) 0) == 0;
	}
	
}}
