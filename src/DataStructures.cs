/*
 * Defines a login record that is written to and read from XML through XmlBase, plus option enums.
 * The password is encrypted only in the stored XML form. Loading lets the base class fill Email
 * and Password and then decrypts the password. Saving encrypts the password in place, lets the
 * base class write it, then restores the plain value.
 */
using System;

namespace BackgroundSwitcher
{
    public class LoginCredentials : XmlBase
    {
        public string Email;
        public string Password;

        public LoginCredentials()
        {
        }

        /// <summary>
        /// Copies both string fields from rhs; a null rhs throws NullReferenceException.
        /// </summary>
        public LoginCredentials(LoginCredentials rhs)
        {
            Email = rhs.Email;
            Password = rhs.Password;
        }

        /// <summary>
        /// True only when both fields are null or empty, so an email with no password is not
        /// anonymous.
        /// </summary>
        public bool IsAnonymous
        {
            get
            {
                return string.IsNullOrEmpty(Email) && string.IsNullOrEmpty(Password);
            }
        }

        public override void LoadFromXml(System.Xml.XmlNode node)
        {
            base.LoadFromXml(node);

            if (!string.IsNullOrEmpty(Password))
            {
                // If decryption throws, the password keeps the value read from XML.
                try
                {
                    Password = EncryptionProvider.DecryptString(Password);
                }
                catch
                {
                }
            }
        }

        public override void SaveToXml(System.Xml.XmlDocument doc, System.Xml.XmlNode root_node)
        {
            // The plain value is restored after the base write, so the object in memory never
            // keeps the encrypted text.
            string old_pass = Password;

            if (!string.IsNullOrEmpty(Password))
            {
                Password = EncryptionProvider.EncryptString(Password);
            }

            base.SaveToXml(doc, root_node);

            Password = old_pass;
        }
        
        public override int  GetHashCode()
        {
            // The hash uses the plain password, so changing either field changes the hash.
            return this.GetHashCodeFromFields(Email, Password);
        }
    }

    public enum TimeToKeep
    {
        Forever,
        OneDay,
        OneWeek,
        TwoWeeks,
        OneMonth,
        ThreeMonths,
        SixMonths,
    }

    public enum FiveHundredPxSearchType
    {
        Popular,
        Editors,
        Upcoming,
        FreshToday,
        SearchTerms,
    }

    public enum FiveHundredPxAdultMode
    {
        Off,
        Strict,
    }

    public enum FacebookMode
    {
        Random,
        SpecificAlbum,
    }

    public enum FacebookSource
    {
        Mine,
        AllFriends,
        SpecificFriend,
        SpecificFriends,
        TaggedWithMe,
        TaggedWithAFriend,
        PhotosOfAllFriends,
    }

    public enum PhanfareMode
    {
        Random,
        NewestImages,
        NewestAlbum,
        SpecificAlbum,
    }

    public enum PhanfareSource
    {
        Mine,
        FriendsAndFamily,
        SpecificRelation,
        FriendsOnly,
        FamilyOnly,
        UserPhotoStream,
    }

    public enum PhanfareImageSize
    {
        FullScreen,
        QuarterScreen,
        ThumbnailTile,
    }
}
