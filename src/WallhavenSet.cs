/*
 * Describes one Wallhaven search: sort order, category and purity flags, optional search terms,
 * and whether the set is in use. The copy constructor duplicates every field, and ToString builds
 * a one-line summary. The equality operators compare all search settings but ignore Enabled.
 */
using System;


namespace BackgroundSwitcher
{
	public class WallhavenSet : XmlBase
	{
		public WallhavenSort SortOrder;
		/// <summary>
		/// A new set starts with General and SFW on and the other categories and purities off.
		/// </summary>
		public bool General = true;
		public bool Anime;
		public bool People;
		public bool SFW = true;
		public bool Sketchy;
		public bool NSFW;
		public string SearchTerms;

		public bool Enabled = true;

		public WallhavenSet() { }

		// Copy constructor
		public WallhavenSet(WallhavenSet rhs)
		{
			SortOrder = rhs.SortOrder;
			General = rhs.General;
			Anime = rhs.Anime;
			People = rhs.People;
			SFW = rhs.SFW;
			Sketchy = rhs.Sketchy;
			NSFW = rhs.NSFW;
			SearchTerms = rhs.SearchTerms;
			Enabled = rhs.Enabled;
		}

		public override string ToString()
		{
			string searchstring = string.Empty;
			string sortorder_str = Wallhaven.SortOrderToString(SortOrder);

			if (string.IsNullOrEmpty(SearchTerms))
			{
				searchstring = sortorder_str;
			}
			else
			{
				searchstring = sortorder_str + " - " + Resources.SearchTerms + " " + SearchTerms;
			}

			// Add the category strings
			string categories = string.Empty;
			if (General || Anime || People)
			{
				if (General)
				{
					categories += Resources.General + " ";
				}
				if (Anime)
				{
					categories += Resources.Anime + " ";
				}
				if (People)
				{
					categories += Resources.People + " ";
				}

				// Each category part is added only when at least one flag is on. For example,
				// General and Anime on give their localized names inside " (...)".
				categories = " (" + categories.Trim() + ")";
			}

			// Add the purity filter strings
			string purities = string.Empty;
			if (SFW || Sketchy || NSFW)
			{
				if (SFW)
				{
					purities += "SFW ";
				}
				if (Sketchy)
				{
					purities += "Sketchy ";
				}
				if (NSFW)
				{
					purities += "NSFW ";
				}

				purities = " [" + purities.Trim() + "]";
			}

			// With no search terms, only General on, and SFW and Sketchy on, the result is the
			// sort text, then the localized General label in parentheses, then "[SFW Sketchy]".
			return (searchstring + categories + purities).Trim();
		}

		public static bool operator ==(WallhavenSet lhs, WallhavenSet rhs)
		{
			// Check if they're both null
			if (((object)lhs == null) && ((object)rhs == null))
			{
				return true;
			}

			// Check if either of them is null
			if (((object)lhs == null) || ((object)rhs == null))
			{
				return false;
			}

			// Enabled is not compared, so a disabled copy equals its enabled original. Search
			// terms compare case-insensitively in the current culture, and null terms differ from
			// empty ones.
			return ((lhs.SortOrder == rhs.SortOrder) &&
					(lhs.General == rhs.General) &&
					(lhs.Anime == rhs.Anime) &&
					(lhs.People == rhs.People) &&
					(lhs.SFW == rhs.SFW) &&
					(lhs.Sketchy == rhs.Sketchy) &&
					(lhs.NSFW == rhs.NSFW) &&
					(String.Compare(lhs.SearchTerms, rhs.SearchTerms, StringComparison.CurrentCultureIgnoreCase) == 0));
		}

		public static bool operator !=(WallhavenSet lhs, WallhavenSet rhs)
		{
			return !(lhs == rhs);
		}

		public override bool Equals(object obj)
		{
			return (this == (obj as WallhavenSet));
		}

		public override int GetHashCode()
		{
			// Hashes a subset of the compared fields, which keeps equal sets hashing alike. Null
			// terms hash as 0, consistent with null matching only null.
			return this.GetHashCodeFromFields(SearchTerms == null ? 0 : StringComparer.CurrentCultureIgnoreCase.GetHashCode(SearchTerms), General, Anime, People, SortOrder);
		}
	}
}
