/*
 * Serializable name and value pair with value equality: two pairs are equal when they have the
 * same runtime type and ordinal-equal names and values. The hash combines both strings.
 */
namespace BiblePlus.Properties
{
	using System;
	using System.Diagnostics;

	using JetBrains.Annotations;

	[DebuggerDisplay("Name: {Name}, Value: {Value}")]
	[Serializable]
	public class NameValuePair
	{
		/// <summary>
		/// Used by serializers; Name and Value stay null until they are set.
		/// </summary>
		public NameValuePair()
		{
		}

		public NameValuePair([NotNull] string name, [NotNull] string value)
		{
			Name = name;
			Value = value;
		}

		[NotNull]
		public string Name { get; set; }

		[NotNull]
		public string Value { get; set; }

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			// Requiring the exact same runtime type keeps equality symmetric between this class
			// and any subclass.
			return obj.GetType() == GetType() && Equals((NameValuePair)obj);
		}

		private bool Equals([NotNull] NameValuePair other)
		{
			return string.Equals(Name, other.Name) && string.Equals(Value, other.Value);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// The null checks cover instances built by the parameterless constructor, whose
				// Name and Value start out null.
				return ((Name?.GetHashCode() ?? 0) * 397) ^ (Value?.GetHashCode() ?? 0);
			}
		}
	}
}
