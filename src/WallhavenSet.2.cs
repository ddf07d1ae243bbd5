/*
 * Describes one saved Wallhaven search: sort order, category and purity flags, search terms and an
 * Enabled switch. The copy constructor duplicates every field, and ToString builds a readable
 * label from localised texts. Equality compares every field except Enabled, treating search terms
 * case-insensitively.
 */
using System;

namespace BackgroundSwitcher
{
    public class WallhavenSet : XmlBase
    {
        public WallhavenSet() { }
        public WallhavenSet(WallhavenSet rhs)
        {
            this.SortOrder = rhs.SortOrder;
            this.General = rhs.General;
            this.Anime = rhs.Anime;
            this.People = rhs.People;
            this.SFW = rhs.SFW;
            this.Sketchy = rhs.Sketchy;
            this.NSFW = rhs.NSFW;
            this.SearchTerms = rhs.SearchTerms;
            this.Enabled = rhs.Enabled;
        }

        /// <summary>
        /// With Relevance, terms "cats", General and Anime, and SFW set, the result is the
        /// relevant-wallpapers label, " - ", the search-terms label, " cats (", the General and
        /// Anime labels, ") [SFW]".
        /// </summary>
        public override string ToString()
        {
            string result = string.Empty;
            string sorting = Wallhaven.SortOrderToString(SortOrder);
            if (string.IsNullOrEmpty(SearchTerms))
            {
                result = sorting;
            }
            else
            {
                result = sorting + " - " + Resources.SearchTerms + " " + SearchTerms;
            }

            string categories = string.Empty;
            // With no category flag set, the parenthesised group is left out entirely; purity
            // works the same way with brackets.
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
                categories = " (" + categories.Trim() + ")";
            }

            string purity = string.Empty;
            if (SFW || Sketchy || NSFW)
            {
                if (SFW)
                {
                    purity += "SFW ";
                }
                if (Sketchy)
                {
                    purity += "Sketchy ";
                }
                if (NSFW)
                {
                    purity += "NSFW ";
                }
                purity = " [" + purity.Trim() + "]";
            }

            return (result + categories + purity).Trim();
        }

        /// <summary>
        /// Enabled is not compared, so a disabled copy equals its enabled original.
        /// </summary>
        public static bool operator ==(WallhavenSet lhs, WallhavenSet rhs)
        {
            if (Equals(lhs, null) && Equals(rhs, null))
            {
                return true;
            }
            if (!Equals(lhs, null) && !Equals(rhs, null))
            {
                return (lhs.SortOrder == rhs.SortOrder &&
                    lhs.General == rhs.General &&
                    lhs.Anime == rhs.Anime &&
                    lhs.People == rhs.People &&
                    lhs.SFW == rhs.SFW &&
                    lhs.Sketchy == rhs.Sketchy &&
                    lhs.NSFW == rhs.NSFW &&
                    String.Compare(lhs.SearchTerms, rhs.SearchTerms, StringComparison.CurrentCultureIgnoreCase) == 0);
            }
            return false;
        }
        public static bool operator !=(WallhavenSet lhs, WallhavenSet rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            return (this == (WallhavenSet)obj);
        }
        public override int GetHashCode()
        {
            return Extensions.GetHashCodeFromFields(this, this.SearchTerms, this.General, this.Anime, this.People, this.SortOrder);
        }

        public WallhavenSort SortOrder;
        /// <summary>
        /// A new set searches General and SFW only, with the enum's default sort order and no
        /// search terms.
        /// </summary>
        public bool General = true;
        public bool Anime;
        public bool People;
        public bool SFW = true;
        public bool Sketchy;
        public bool NSFW;
        public string SearchTerms;
        public bool Enabled = true;
    }
}
