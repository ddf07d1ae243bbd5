/*
 * Holds one SmugMug photo-source setting: a Mode, the album used when the mode is SpecificAlbum,
 * and an Enabled flag. ToString gives the localized label for the setting. Equality compares Mode
 * and, for SpecificAlbum only, the album; Enabled is not compared.
 */
using System;
using System.Globalization;

namespace BackgroundSwitcher
{
	/// <summary>
	/// Represents a user's SmugMug photo sets.  These can be pools or sets created by the user.
	/// </summary>
	public class SmugMugPhotoSet : XmlBase
	{
		public SmugMugMode Mode;
		public SmugMugAlbum Album = new SmugMugAlbum();
		public bool Enabled = true;

		public SmugMugPhotoSet()
		{
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		public SmugMugPhotoSet(SmugMugPhotoSet rhs)
		{
			Mode = rhs.Mode;
			// The album is copied through its copy constructor, so the new set does not share it
			// with rhs.
			Album = new SmugMugAlbum(rhs.Album);
			Enabled = rhs.Enabled;
		}


		public override string ToString()
		{
			switch (Mode)
			{
				case SmugMugMode.Random:
					return Resources.PhotosOfMine;
				case SmugMugMode.SpecificAlbum:
					return string.Format(CultureInfo.CurrentCulture, Resources.PhotosInMyAlbumX, Album.Title);
				default:
					return Resources.Unknown;
			}
		}

		public static bool operator ==(SmugMugPhotoSet lhs, SmugMugPhotoSet rhs)
		{
			if ((object)lhs == null && (object)rhs == null)
				return true;

			if ((object)lhs != null && (object)rhs != null)
			{
				bool equal = true;
				if (lhs.Mode == rhs.Mode)
				{
					switch (lhs.Mode)
					{
						case SmugMugMode.Random:
							//don't need to do anything, already equal
							break;
						case SmugMugMode.SpecificAlbum:
							// For SpecificAlbum, the albums are compared with SmugMugAlbum's ==
							// operator. For Random, or any other mode with matching Mode values,
							// the sets count as equal whatever their albums.
							equal &= (lhs.Album == rhs.Album);
							break;
					}
				}
				else
					equal = false;

				return equal;
			}
			return false;
		}

		public static bool operator !=(SmugMugPhotoSet lhs, SmugMugPhotoSet rhs)
		{
			return !(lhs == rhs);
		}

		public override bool Equals(object obj)
		{
			SmugMugPhotoSet other = obj as SmugMugPhotoSet;
			return this == other;
		}

		public override int GetHashCode()
		{
			return this.GetHashCodeFromFields(Mode, Album);
		}
	}
}
