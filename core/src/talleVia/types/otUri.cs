using core.talleVia.prideDexs;
using System;

namespace core.talleVia.types
{
	class otUri : otObject
	{
		private string mOriginalString;

		private void convHelper()
		{
		}
		public otUri(string fromString)
		{
			mOriginalString = fromString;
		}

		public virtual string GetOriginalString()
		{
			return mOriginalString;
		}

		/// <summary>
		/// Builds the path of uri relative to this one; relative inputs are made absolute on a
		/// placeholder scheme so Uri.MakeRelativeUri accepts them.
		/// </summary>
		public virtual otUri MakeRelativeUri(otUri uri)
		{
			var targetUriStr = this.mOriginalString;
			var sourceUriStr = uri.mOriginalString;
			var targetUri = new Uri(targetUriStr, UriKind.RelativeOrAbsolute);
			if (!targetUri.IsAbsoluteUri)
			{
				// The Uri.MakeRelativeUri method requires that both Uris being compared are absolute
				// Since we are only interested in the relative paths (not the Scheme or Host) we
				// set artificial Uri Scheme and Host properties then remove them after the call to MakeRelativeUri
				targetUri = new Uri("ot-temp://" + (targetUriStr.StartsWith("/") ? "" : "/") + targetUriStr, UriKind.Absolute);
			}
			var sourceUri = new Uri(sourceUriStr, UriKind.RelativeOrAbsolute);
			if (!sourceUri.IsAbsoluteUri)
			{
				// The source borrows the target's scheme and host so both share the same root and
				// only paths differ.
				sourceUri = new Uri(string.Format("{0}://{1}{2}{3}", targetUri.Scheme, targetUri.Host, sourceUriStr.StartsWith("/") ? "" : "/", sourceUriStr), UriKind.Absolute);
			}
			var result = targetUri.MakeRelativeUri(sourceUri).OriginalString;
			// Strips the placeholder scheme in case the result came back absolute.
			if (result.StartsWith("ot-temp://"))
			{
				result = result.Substring("ot-temp://".Length);
			}
			return new otUri(result);
		}
	}
}
