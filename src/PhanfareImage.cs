/*
 * Holds one image returned by GetPhotos and exposes it through IPhoto. Its page URL, and the
 * fields it is compared on, depend on Version: 1 also uses UserName, while 2 uses UserId for the
 * URL and ignores UserName in equality.
 */
using System;

namespace BackgroundSwitcher
{
	public class PhanfareImage : XmlBase, IPhoto
	{
		// Data

		// for API 2.0, username is empty and not required
		public string UserName = null;
		public string ImageId = null;
		public string SectionId = null;
		public string AlbumId = null;
		public string Caption = null;

		public int Width = 0;
		public int Height = 0;

		/// <summary>
		/// GetPhotos always sets 2; version 1 changes which URL pattern and which fields
		/// PhotoPageURL and equality use.
		/// </summary>
		public int Version = 2;

		// This is the user name for API 2.0, and the user email address for API 1.0
		public string UserId;
		/// <summary>
		/// Carries the ExcludeFromXml attribute like PhanfareAlbum.UserId, and nothing in these
		/// files sets it.
		/// </summary>
		[ExcludeFromXml] public Phanfare2 PhanfareSession;

		public DateTime DateTaken = DateTime.MinValue;

		// Methods
		public string PhotoPageURL
		{
			// Version 1 fills the page pattern with UserName, and any other version with UserId,
			// followed by album, section and image ids.
			get
			{
				if(Version == 1)
				{
					return string.Format(System.Globalization.CultureInfo.InvariantCulture, URLsAndKeys.PhanfarePhotoPagePrototype, UserName, AlbumId, SectionId, ImageId);
				}
				else
				{
					return string.Format(System.Globalization.CultureInfo.InvariantCulture, URLsAndKeys.Phanfare2PhotoPagePrototype, UserId, AlbumId, SectionId, ImageId);
				}
			}
		}

		public static bool operator ==(PhanfareImage lhs, PhanfareImage rhs)
		{
			// Images of different versions never match, even when their ids are equal.
			if(lhs.Version != rhs.Version)
			{
				return false;
			}

			if(lhs.Version == 1)
			{
				return
					(
					(string.Compare(lhs.UserName, rhs.UserName, StringComparison.OrdinalIgnoreCase) == 0) &&
					(string.Compare(lhs.ImageId, rhs.ImageId, StringComparison.OrdinalIgnoreCase) == 0) &&
					(string.Compare(lhs.SectionId, rhs.SectionId, StringComparison.OrdinalIgnoreCase) == 0) &&
					(string.Compare(lhs.AlbumId, rhs.AlbumId, StringComparison.OrdinalIgnoreCase) == 0)
					);
			}
			else
			{
				return
					(
					(string.Compare(lhs.ImageId, rhs.ImageId, StringComparison.OrdinalIgnoreCase) == 0) &&
					(string.Compare(lhs.SectionId, rhs.SectionId, StringComparison.OrdinalIgnoreCase) == 0) &&
					(string.Compare(lhs.AlbumId, rhs.AlbumId, StringComparison.OrdinalIgnoreCase) == 0)
					);
			}
		}

		public static bool operator !=(PhanfareImage lhs, PhanfareImage rhs)
		{
			return !(lhs == rhs);
		}

		public override bool Equals(object obj)
		{
			return this == (PhanfareImage)obj;
		}

		public override int GetHashCode()
		{
			// Version and UserName are always hashed, even for version 2 where equality ignores
			// UserName.
			return this.GetHashCodeFromFields(Version, UserName, ImageId, SectionId, AlbumId);
		}

		// IPhoto
		public string OriginalLocation { get { return PhotoPageURL; } }

		public string PictureTitle { get { return Caption; } }

		public DateTime PhotoDate { get { return DateTaken; } }

		/// <summary>
		/// The page URL doubles as the image's unique identifier.
		/// </summary>
		public string UniqueIdentifier { get { return OriginalLocation; } }
	}
}
