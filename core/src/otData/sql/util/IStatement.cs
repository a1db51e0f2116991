/*
 * A prepared SQL statement whose parameters are bound by index and can be looked up by name. Step
 * advances it and Reset rewinds it, each returning a StatementStatus. Column names and values are
 * then read by index. Because it is IDisposable, it can be scoped with a using block.
 */
using System;
using core.talleVia.prideDexs;
using StatementStatus = core.deprecated.dortaRia.common.otEnum.StatementStatus;
using core.talleVia.json;
using core.talleVia.types;

namespace core.otData.sql.util
{
	internal interface IStatement : IObject, IDisposable
	{
		byte[] ColumnAsBlob (int index);

		/// <summary>
		/// BindBlob has two overloads, taking either a raw byte array or an otByteArray.
		/// </summary>
		void BindBlob (int index, byte[] value);

		StatementStatus Status ();

		StatementStatus Step ();

		StatementStatus Reset ();

		int ColumnCount ();

		otSQLCol ColumnValue (int index);

		otString ColumnName (int index);

		int ParameterCount ();

		string ParameterName (int index);

		int ParameterIndex (string name);

		void BindValue (int index, string value);

		void BindBlob (int index, otByteArray value);
	}
}
