/*
 * Holds one album's id, name, owner, start date and private flag as parsed from a service reply;
 * equality and hashing use only the id and name.
 */
using System;

namespace BackgroundSwitcher
{
	public class PhanfareAlbum : XmlBase
	{
		// Data
		public string AlbumId = null;
		public string AlbumName;
		[ExcludeFromXml] public string UserId;
		public DateTime AlbumDate;
		public bool Private;

		// Methods
		public PhanfareAlbum() { }

		/// <summary>
		/// Copies only the id and name; UserId, AlbumDate and Private keep their defaults.
		/// </summary>
		public PhanfareAlbum(PhanfareAlbum rhs)
		{
			AlbumId = rhs.AlbumId;
			AlbumName = rhs.AlbumName;
		}

		/// <summary>
		/// Albums match when both id and name are equal ignoring case; date, owner and privacy are
		/// not compared.
		/// </summary>
		public static bool operator ==(PhanfareAlbum lhs, PhanfareAlbum rhs)
		{
			return
				(
				(string.Compare(lhs.AlbumId, rhs.AlbumId, StringComparison.OrdinalIgnoreCase) == 0) &&
				(string.Compare(lhs.AlbumName, rhs.AlbumName, StringComparison.OrdinalIgnoreCase) == 0)
				);
		}

		/// <summary>
		/// Static predicate with the shape of Predicate&lt;PhanfareAlbum&gt;, for filtering album
		/// lists.
		/// </summary>
		public static bool IsPrivate(PhanfareAlbum album)
		{
			return album.Private;
		}

		public static bool operator !=(PhanfareAlbum lhs, PhanfareAlbum rhs)
		{
			return !(lhs == rhs);
		}

		public override bool Equals(object obj)
		{
			return this == (PhanfareAlbum)obj;
		}

		/// <summary>
		/// Hashes the same two fields that equality compares, so equal albums hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return this.GetHashCodeFromFields(AlbumId, AlbumName);
		}
	}
}
