/*
 * Builds a row one column at a time, each column named and typed as an integer, a double, a string
 * or null.
 */
using core.talleVia.types;

namespace core.otData.sql
{
	internal interface ISQLRow
	{
		void AddIntegerColumn (otString name, long value);

		void AddDoubleColumn (otString name, double value);

		void AddStringColumn (otString name, otString value);

		void AddNullColumn (otString name);
	}
}
