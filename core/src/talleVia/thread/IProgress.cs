/*
 * Receives progress values of type T; it is a separate type from System.IProgress<T>.
 */
using System;
using core.talleVia.prideDexs;

namespace core.talleVia.thread
{
	internal interface IProgress<T> : IObject
	{
		void Report (T progress);
	}
}
