/*
 * Holds one Phanfare profile's settings and persists them to XML through XmlBase, encrypting the
 * user and site passwords in the saved form and decrypting them again on load. Equality checks
 * mode, version, source, user name and password, album id, relation, site name and anonymous flag,
 * and counts NewestCount only in NewestImages mode. ToString builds a localized description of
 * what the profile shows. It picks a mode-based phrase for version 1, photo-stream or anonymous
 * profiles, and a source- or relation-based phrase otherwise.
 */
using System;
using System.Xml;
using System.Globalization;

namespace BackgroundSwitcher
{
	/// <summary>
	/// Phanfare specific user profile
	/// </summary>
	public class PhanfareProfile : XmlBase
	{
		/// <summary>
		/// At Version above 1, User.Password is encrypted in XML. At 1 it is read and written
		/// unchanged.
		/// </summary>
		public int Version = 2;
		public PhanfareUser User = new PhanfareUser();
		public PhanfareMode Mode;
		public PhanfareAlbum Album = new PhanfareAlbum();
		/// <summary>
		/// Only read when Mode is NewestImages, in equality, hashing and the description.
		/// </summary>
		public int NewestCount;
		public bool Enabled = true;
		public PhanfareSource Source;
		public PhanfareRelation Relation = new PhanfareRelation();
		/// <summary>
		/// When true, the description names the site via SiteName instead of User.Name.
		/// </summary>
		public bool AnonymousMode = true;

		/// <summary>
		/// SitePassword is encrypted on save and decrypted on load whatever the Version.
		/// </summary>
		public string SiteName;
		public string SitePassword;

		public PhanfareProfile()
		{
		}

		/// <summary>
		/// User, Album and Relation are rebuilt through their own copy constructors rather than
		/// shared by reference. The other fields are assigned directly.
		/// </summary>
		public PhanfareProfile(PhanfareProfile profile)
		{
			this.Version = profile.Version;
			this.User = new PhanfareUser(profile.User);
			this.Mode = profile.Mode;
			this.Album = new PhanfareAlbum(profile.Album);
			this.NewestCount = profile.NewestCount;
			this.Enabled = profile.Enabled;
			this.Source = profile.Source;
			this.Relation = new PhanfareRelation(profile.Relation);
			this.AnonymousMode = profile.AnonymousMode;
			this.SiteName = profile.SiteName;
			this.SitePassword = profile.SitePassword;
		}

		/// <summary>
		/// Loads the data from an XML node.
		/// </summary>
		/// <param name="node"></param>
		public override void LoadFromXml(XmlNode node)
		{
			// Decryption runs after the base load, which supplies the stored values it works on.
			base.LoadFromXml(node);

			if (this.Version > 1)
			{
				if (!String.IsNullOrEmpty(this.User.Password))
				{
					try
					{
						this.User.Password = EncryptionProvider.DecryptString(this.User.Password);
					}
					catch
					{
						// Eat it. This can happen if the profile was somehow
						// saved without the password data being encrypted.
						this.User.Password = String.Empty;
					}
				}
			}

			if (!String.IsNullOrEmpty(this.SitePassword))
			{
				try
				{
					this.SitePassword = EncryptionProvider.DecryptString(this.SitePassword);
				}
				catch
				{
					// A site password that cannot be decrypted is cleared rather than failing the
					// whole load.
					this.SitePassword = String.Empty;
				}
			}
		}

		/// <summary>
		/// Saves the profile with encrypted data.
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="root_node"></param>
		public override void SaveToXml(XmlDocument doc, XmlNode root_node)
		{
			// The plain passwords are kept so they can be restored after the base write, leaving
			// this object decrypted once SaveToXml returns.
			string userPassword = this.User.Password;
			string sitePassword = this.SitePassword;

			if ((Version > 1) && (!String.IsNullOrEmpty(this.User.Password)))
			{
				this.User.Password = EncryptionProvider.EncryptString(this.User.Password);
			}

			if (!String.IsNullOrEmpty(this.SitePassword))
			{
				this.SitePassword = EncryptionProvider.EncryptString(this.SitePassword);
			}
			
			// The base serializer writes the temporarily encrypted values.
			base.SaveToXml(doc, root_node);

			this.User.Password = userPassword;
			this.SitePassword = sitePassword;
		}

		/// <summary>
		/// String fields, including the password, are compared case-insensitively under the
		/// invariant culture.
		/// </summary>
		public static bool operator ==(PhanfareProfile lhs, PhanfareProfile rhs)
		{
			if (ReferenceEquals(lhs, rhs))
				return true;
			if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null))
				return false;

			bool same = true;
			// A difference in Mode, Version or Source makes the profiles unequal without checking
			// anything else.
			if ((lhs.Mode == rhs.Mode) && (lhs.Version == rhs.Version) && (lhs.Source == rhs.Source))
			{
				// Two Random profiles with NewestCount 5 and 10 still compare equal, because only
				// NewestImages checks the count.
				switch (lhs.Mode)
				{
					case PhanfareMode.NewestImages:
						same &= (lhs.NewestCount == rhs.NewestCount);
						break;
				}
				same &= ((String.Compare(lhs.User.Name, rhs.User.Name, true, CultureInfo.InvariantCulture) == 0) &&
						(String.Compare(lhs.User.Password, rhs.User.Password, true, CultureInfo.InvariantCulture) == 0) &&
						(String.Compare(lhs.Album.AlbumId, rhs.Album.AlbumId, true, CultureInfo.InvariantCulture) == 0) &&
						(lhs.Relation == rhs.Relation) &&
						(String.Compare(lhs.SiteName, rhs.SiteName, true, CultureInfo.InvariantCulture) == 0) &&
						(lhs.AnonymousMode == rhs.AnonymousMode));
			}
			else
			{
				same = false;
			}

			return same;
		}

		public static bool operator !=(PhanfareProfile lhs, PhanfareProfile rhs)
		{
			return !(lhs == rhs);
		}

		/// <summary>
		/// An object that is not a PhanfareProfile casts to null, so == returns false for it.
		/// </summary>
		public override bool Equals(object obj)
		{
			PhanfareProfile rhs = obj as PhanfareProfile;
			return (this == rhs);
		}

		public override int GetHashCode()
		{
			// NewestCount is replaced by 0 outside NewestImages mode, mirroring the equality rule.
			return Extensions.GetHashCodeFromFields(this,
					  this.Mode,
					  this.Version,
					  this.Source,
					  (this.Mode == PhanfareMode.NewestImages) ? this.NewestCount : 0,
					  this.User,
					  this.Album,
					  this.Relation,
					  this.AnonymousMode);
		}

		public override string ToString()
		{
			string profile = "";

			// If it's version 1 of the profile, then just go with it.
			if (Version == 1 || (Version == 2 && (Source == PhanfareSource.UserPhotoStream)) || (Version == 2 && AnonymousMode))
			{
				// Here the mode alone picks the phrase. A suffix then names the site for anonymous
				// profiles or the user name otherwise.
				switch (Mode)
				{
					case PhanfareMode.Random:
						profile = Resources.RandomPhotos;
						break;
					case PhanfareMode.NewestImages:
						profile = String.Format(CultureInfo.CurrentCulture, Resources.NewestXPhotos, NewestCount);
						break;
					case PhanfareMode.NewestAlbum:
						profile = Resources.NewestAlbum;
						break;
					case PhanfareMode.SpecificAlbum:
						profile = String.Format(CultureInfo.CurrentCulture, Resources.RandomPhotosInAlbumX, Album.AlbumName);
						break;
				}
				if (AnonymousMode)
				{
					// The suffix is Resources.FromX filled with a space and SiteName followed by
					// the user URL label.
					profile += String.Format(CultureInfo.CurrentCulture, Resources.FromX,
											  " ",
											  SiteName + URLsAndKeys.PhanfareUserURLLabel);
				}
				else
				{
					profile += String.Format(CultureInfo.CurrentCulture, " ({0})",
											 User.Name);
				}
			}
			else
			{
				// This branch is reached by version 2 profiles with other sources and by any
				// Version other than 1 or 2. The three relation-group sources use fixed phrases,
				// and SpecificRelation combines the mode with Relation.Name.
				switch (Source)
				{
					case PhanfareSource.FriendsAndFamily:
						profile = Resources.RandomPhotosFromFriendsAndFamily;
						break;
					case PhanfareSource.FamilyOnly:
						profile = Resources.RandomPhotosFromFamilyOnly;
						break;
					case PhanfareSource.FriendsOnly:
						profile = Resources.RandomPhotosFromFriendsOnly;
						break;
					case PhanfareSource.SpecificRelation:
						switch (Mode)
						{
							case PhanfareMode.Random:
								profile = String.Format(CultureInfo.CurrentCulture, Resources.RandomPhotosFromX, Relation.Name);
								break;
							case PhanfareMode.NewestImages:
								profile = String.Format(CultureInfo.CurrentCulture, Resources.NewestXPhotosFromY, NewestCount, Relation.Name);
								break;
							case PhanfareMode.NewestAlbum:
								profile = String.Format(CultureInfo.CurrentCulture, Resources.NewestAlbumFromX, Relation.Name);
								break;
							case PhanfareMode.SpecificAlbum:
								profile = String.Format(CultureInfo.CurrentCulture, Resources.PhotosFromXInTheAlbumY, Relation.Name, Album.AlbumName);
								break;
						}
						break;
				}

			}

			// A Mode or Source value matched by no case leaves the text empty, which falls back to
			// Resources.Unknown.
			if (!String.IsNullOrEmpty(profile))
				return profile;
			else
				return Resources.Unknown;
		}
	}
}
