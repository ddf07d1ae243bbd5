/*
 * Holds a login name and password pair; two users are equal when both fields match ignoring case.
 */
using System;

namespace BackgroundSwitcher
{
	public class PhanfareUser : XmlBase
	{
		// Data
		public string Name = null;
		public string Password = null;

		// Methods
		public PhanfareUser() { }

		public PhanfareUser(PhanfareUser rhs)
		{
			Name = rhs.Name;
			Password = rhs.Password;
		}

		/// <summary>
		/// Both name and password are compared ignoring case, so "Pass" and "pass" count as the
		/// same.
		/// </summary>
		public static bool operator ==(PhanfareUser lhs, PhanfareUser rhs)
		{
			return
				(
				(string.Compare(lhs.Name, rhs.Name, StringComparison.OrdinalIgnoreCase) == 0) &&
				(string.Compare(lhs.Password, rhs.Password, StringComparison.OrdinalIgnoreCase) == 0)
				);
		}

		public static bool operator !=(PhanfareUser lhs, PhanfareUser rhs)
		{
			return !(lhs == rhs);
		}

		public override bool Equals(object obj)
		{
			return this == (PhanfareUser)obj;
		}

		public override int GetHashCode()
		{
			return this.GetHashCodeFromFields(Name, Password);
		}
	}
}
