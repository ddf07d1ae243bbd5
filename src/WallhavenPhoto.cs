/*
 * Holds one Wallhaven photo's URLs, size and date and exposes them through IPhoto to the cache and
 * the switcher. Equality and hashing use PhotoId only, so two records with the same id but
 * different links compare equal.
 */
using System;


namespace BackgroundSwitcher
{
	public class WallhavenPhoto : XmlBase, IPhoto
	{
		public string PhotoId;
		public string Link;
		public string Thumbnail;
		public string MediumSize;
		public string FullSize;
		/// <summary>
		/// Defaults to DateTime.MinValue until set; PhotoDate returns it as is.
		/// </summary>
		public DateTime Created = DateTime.MinValue;

		public int Width;
		public int Height;

		public WallhavenPhoto() { }

		/// <summary>
		/// A photo counts as usable only when the full-size URL, link and id are all non-empty.
		/// Thumbnail, medium size and date may be missing.
		/// </summary>
		public bool IsValid()
		{
			if (string.IsNullOrEmpty(FullSize) ||
				string.IsNullOrEmpty(Link) ||
				string.IsNullOrEmpty(PhotoId))
			{
				return false;
			}

			return true;
		}

		public string OriginalLocation
		{
			get
			{
				return Link;
			}
		}

		public string PictureTitle
		{
			get
			{
				return string.Empty;
			}
		}

		public DateTime PhotoDate
		{
			get
			{
				return Created;
			}
		}

		/// <summary>
		/// The IPhoto identity is the page link, whereas ==, Equals and GetHashCode use PhotoId.
		/// </summary>
		public string UniqueIdentifier
		{
			get
			{
				return OriginalLocation;
			}
		}

		public override string ToString()
		{
			return PhotoId;
		}

		public static bool operator ==(WallhavenPhoto lhs, WallhavenPhoto rhs)
		{
			// Check if they're both null first
			if (((object)lhs == null) && ((object)rhs == null))
			{
				return true;
			}

			// Check if either of them is null
			if (((object)lhs == null) || ((object)rhs == null))
			{
				return false;
			}

			return (lhs.PhotoId == rhs.PhotoId);

		}

		public static bool operator !=(WallhavenPhoto lhs, WallhavenPhoto rhs)
		{
			return !(lhs == rhs);
		}

		public override bool Equals(object obj)
		{
			WallhavenPhoto rhs = obj as WallhavenPhoto;

			return (this == rhs);
		}

		public override int GetHashCode()
		{
			return this.GetHashCodeFromFields(PhotoId);
		}
	}
}
