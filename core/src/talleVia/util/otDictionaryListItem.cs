using core.talleVia.prideDexs;

namespace core.talleVia.util
{
	/// <summary>
	/// One key/value entry of an otDictionary bin chain. The key's hash is taken once, when the
	/// entry is made.
	/// </summary>
	internal class otDictionaryListItem
	{
		private readonly otObject mKey;
		private readonly otObject mValue;
		private readonly long mKeyHash;
		private otDictionaryListItem mNext;

		public otDictionaryListItem(otObject key, otObject value)
		{
			mKey = key;
			mValue = value;
			mKeyHash = key.GetHash();
		}

		public otObject GetKey()
		{
			return mKey;
		}

		public long GetKeyHash()
		{
			return mKeyHash;
		}

		public otObject GetValue()
		{
			return mValue;
		}

		public otDictionaryListItem GetNextDictionaryItem()
		{
			return mNext;
		}

		public void SetNextDictionaryItem(otDictionaryListItem next)
		{
			mNext = next;
		}
	}
}
