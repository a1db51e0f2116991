/*
 * Collects positional bind arguments for a query as an ordered list of strings. Integers and
 * doubles are formatted to text when they are added, and strings are appended as given. The static
 * factories build a one-argument list, and AddAllFromArray converts a mixed object array in order.
 */
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.prideDexs;

namespace core.otData.sql {
	//! @file
	//! Contains the declaration of the sqlite args

	//! Implementation of an otSQLArgs class
	/*!
		@ingroup core_otSQL
	*/
	internal class otSQLArgs : otObject
	{
		protected otMutableArray<otString> mArgs;
		public otSQLArgs ()
		{
			// _init is virtual and runs from the constructor, so a subclass override executes
			// before that subclass's own constructor body.
			_init ();
		}
		public static otSQLArgs CreateSQLArgsWithInt64 (long arg)
		{
			otSQLArgs newSQLArgs = new otSQLArgs ();
			newSQLArgs.AddInt64 (arg);
			return newSQLArgs;
		}
		public static otSQLArgs CreateSQLArgsWithDouble (double arg)
		{
			otSQLArgs newSQLArgs = new otSQLArgs ();
			newSQLArgs.AddDouble (arg);
			return newSQLArgs;
		}
		public static otSQLArgs CreateSQLArgsWithString (string arg)
		{
			otSQLArgs newSQLArgs = new otSQLArgs ();
			newSQLArgs.AddString (arg);
			return newSQLArgs;
		}
		public static otSQLArgs CreateSQLArgsWithString (otString arg)
		{
			otSQLArgs newSQLArgs = new otSQLArgs ();
			newSQLArgs.AddString (arg);
			return newSQLArgs;
		}
		public virtual otSQLArgs CreateCopy ()
		{
			otSQLArgs newSQLArgs = new otSQLArgs ();
			// Replaces the array the new instance got from _init with a copy of this one's list.
			newSQLArgs.mArgs = this.mArgs.CopyToMutableArray<otString> ();
			return newSQLArgs;
		}
		protected virtual void _init ()
		{
			mArgs = new otMutableArray<otString> ();
		}
		public virtual otString GetAt (int index)
		{
			otString retVal = null;
			if (mArgs != null && index >= 0 && index < mArgs.Length ()) {
				retVal = mArgs.GetAt (index);
			}
			return retVal;
		}
		public virtual void AddInt64 (long arg)
		{
			otString newArg = otString.StringWithFormat ("%1$lld", arg);
			mArgs.Append (newArg);
		}
		public virtual void AddDouble (double arg)
		{
			// Uses the same format pattern that otSQLCol applies when rendering a double column as
			// a string.
			otString newArg = otString.StringWithFormat ("%1$.16lf", arg);
			mArgs.Append (newArg);
		}
		public virtual void AddString (string arg)
		{
			otString newArg = otString.CreateString (arg);
			mArgs.Append (newArg);
			newArg = null;
		}
		public virtual void AddString (otString arg)
		{
			mArgs.Append (arg);
		}
		/// <summary>
		/// values must not be null. Null entries are skipped rather than bound, so later arguments
		/// shift down: [5, null, "a"] yields two arguments, "5" then "a".
		/// </summary>
		public virtual void AddAllFromArray (otArray<otObject> values)
		{
			int argsCount = values.Length ();
			for (int i = 0; i < argsCount; i++) {
				otObject obj = values.GetAt (i);
				if (obj is otInt64) {
					otInt64 intObj = (otInt64)obj;
					AddInt64 (intObj.GetValue ());
				} else if (obj != null) {
					otString strObj = obj.ToOTString ();
					AddString (strObj);
				}
			}
		}
		public virtual int Length ()
		{
			int retVal = 0;
			if (mArgs != null) {
				retVal = mArgs.Length ();
			}
			return retVal;
		}
		public virtual void Clear ()
		{
			if (mArgs != null) {
				mArgs.Clear ();
			}
		}
	}
}
