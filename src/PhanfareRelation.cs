/*
 * Holds one person linked to the account, as built by GetMyRelations from a profile element. Two
 * relations are equal when their user ids match ignoring case, and static predicates pick out
 * family or friends by the relationship text.
 */
namespace BackgroundSwitcher
{
	public class PhanfareRelation : XmlBase
	{
		// Data
		public string Name = null;
		public string Relationship;
		public string ImageURL;
		public string UserId;

		// Methods
		public PhanfareRelation() { }

		public PhanfareRelation(PhanfareRelation rhs)
		{
			Name = rhs.Name;
			Relationship = rhs.Relationship;
			ImageURL = rhs.ImageURL;
			UserId = rhs.UserId;
		}

		/// <summary>
		/// Matches the relation text "family" in any case; with IsFriend it fits
		/// Predicate&lt;PhanfareRelation&gt; for filtering lists.
		/// </summary>
		public static bool IsFamily(PhanfareRelation rhs)
		{
			return (string.Compare(rhs.Relationship, "family", true, System.Globalization.CultureInfo.InvariantCulture) == 0);
		}

		public static bool IsFriend(PhanfareRelation rhs)
		{
			return (string.Compare(rhs.Relationship, "friend", true, System.Globalization.CultureInfo.InvariantCulture) == 0);
		}

		/// <summary>
		/// Only UserId is compared, ignoring case, so the same person listed under two names or
		/// relations counts as equal.
		/// </summary>
		public static bool operator ==(PhanfareRelation lhs, PhanfareRelation rhs)
		{
			return (string.Compare(lhs.UserId, rhs.UserId, true, System.Globalization.CultureInfo.InvariantCulture) == 0);
		}

		public static bool operator !=(PhanfareRelation lhs, PhanfareRelation rhs)
		{
			return !(lhs == rhs);
		}

		public override bool Equals(object obj)
		{
			// Uses a soft cast, so any object that is not a relation reaches the operator as null.
			PhanfareRelation other = obj as PhanfareRelation;
			return (this == other);
		}

		public override int GetHashCode()
		{
			return this.GetHashCodeFromFields(UserId);
		}
	}
}
