/*
 * Orders ints ascending for IComparer<int> users by returning the difference a - b.
 */
using core.talleVia.prideDexs;

using System.Collections.Generic;

namespace core.talleVia.types.comparers
{
	class SimpleIntComparer : otObject, IComparer<int>
	{
		private void convHelper()
		{
		}
		public SimpleIntComparer()
		{
		}

		public virtual int Compare(int a, int b)
		{
			return a - b;
		}
	}
}
