/*
 * Describes one source of photos, chosen by Mode: a user's random photos, one album, a text search
 * or a private URL. ToString formats only the fields of the current mode. The copy constructor
 * gives the copy its own Album. Equality compares every setting except Enabled.
 */
using System;
using System.Globalization;

namespace BackgroundSwitcher {
	public enum PicasaMode {
		Random, // random photoset from the specified user
		SpecificAlbum,
		SearchText,
		PrivateUrl
	}

	public class PicasaPhotoSet : XmlBase {
		public string UserName;
		/// <summary>
		/// New sets start in search mode, enabled, with 250 results.
		/// </summary>
		public PicasaMode Mode = PicasaMode.SearchText;
		public PicasaAlbum Album = new PicasaAlbum();
		public string SearchText;
		public int SearchResults = 250;
		public string PrivateUrl;
		public bool Enabled = true;

		public PicasaPhotoSet() {
		}

		public PicasaPhotoSet(PicasaPhotoSet rhs) {
			Mode = rhs.Mode;
			// The copy gets its own album, so editing it leaves the source's album unchanged.
			Album = new PicasaAlbum(rhs.Album);
			UserName = rhs.UserName;
			SearchText = rhs.SearchText;
			SearchResults = rhs.SearchResults;
			PrivateUrl = rhs.PrivateUrl;
			Enabled = rhs.Enabled;
		}

		public override string ToString() {
			// Each mode formats only its own fields; for example, SearchText with 250 and "sunset"
			// fills FirstXPhotosFromSearchY, and an unlisted Mode value gives Unknown.
			switch (Mode) {
			case PicasaMode.Random:
				return String.Format(CultureInfo.CurrentCulture, Resources.RandomPhotosFromX, UserName);
			case PicasaMode.SpecificAlbum:
				return String.Format(CultureInfo.CurrentCulture, Resources.PhotosFromXInTheAlbumY, UserName, Album.Title);
			case PicasaMode.SearchText:
				return String.Format(CultureInfo.CurrentCulture, Resources.FirstXPhotosFromSearchY, SearchResults, SearchText);
			case PicasaMode.PrivateUrl:
				return String.Format(CultureInfo.CurrentCulture, Resources.ThisPrivateAlbumX, PrivateUrl);
			default:
				return Resources.Unknown;
			}
		}

		public static bool operator ==(PicasaPhotoSet lhs, PicasaPhotoSet rhs) {
			if (ReferenceEquals(lhs, rhs))
				return true;
			if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null))
				return false;
			// Enabled is left out, so turning a set on or off keeps it equal to its copy; the text
			// fields ignore case under the invariant culture.
			return lhs.Mode == rhs.Mode
			&& lhs.Album == rhs.Album
			&& String.Compare(lhs.UserName, rhs.UserName, true, CultureInfo.InvariantCulture) == 0
			&& String.Compare(lhs.SearchText, rhs.SearchText, true, CultureInfo.InvariantCulture) == 0
			&& String.Compare(lhs.PrivateUrl, rhs.PrivateUrl, true, CultureInfo.InvariantCulture) == 0
			&& lhs.SearchResults == rhs.SearchResults
			;
		}

		public static bool operator !=(PicasaPhotoSet lhs, PicasaPhotoSet rhs) {
			return !(lhs == rhs);
		}

		public override bool Equals(object obj) {
			return this == (obj as PicasaPhotoSet);
		}

		public override int GetHashCode() {
			return this.GetHashCodeFromFields(Mode, Album, UserName, SearchText, PrivateUrl, SearchResults);
		}
	}
}
