/*
 * Album identity for photo-set settings: an ID and a title that can be copied and compared by
 * value, with the ID matched exactly and the title matched ignoring case.
 */
using System;

namespace BackgroundSwitcher {
	public class PicasaAlbum : XmlBase {
		public string Title;
		public string AlbumID;

		public PicasaAlbum() {
		}

		public PicasaAlbum(PicasaAlbum rhs) {
			Title = rhs.Title;
			AlbumID = rhs.AlbumID;
		}

		public static bool operator ==(PicasaAlbum lhs, PicasaAlbum rhs) {
			if (ReferenceEquals(lhs, rhs))
				return true;
			if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null))
				return false;
			// Titles use an ordinal case-insensitive compare, so "Trips" equals "TRIPS" when the
			// IDs match.
			return lhs.AlbumID == rhs.AlbumID
			&& String.Compare(lhs.Title, rhs.Title, StringComparison.OrdinalIgnoreCase) == 0
			;
		}

		public static bool operator !=(PicasaAlbum lhs, PicasaAlbum rhs) {
			return !(lhs == rhs);
		}

		public override bool Equals(object obj) {
			return this == (obj as PicasaAlbum);
		}

		public override int GetHashCode() {
			return this.GetHashCodeFromFields(AlbumID, Title);
		}
	}
}
