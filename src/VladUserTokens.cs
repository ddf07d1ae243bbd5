/*
 * Caches a user token per email and password pair in an XML file. Entries are keyed by a SHA-256
 * hash of the pair, so the file holds the hash rather than the credentials. The static map is
 * loaded lazily by the first public call and then shared. Each change rewrites the whole file.
 * FindUserToken treats entries older than one day as missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;


namespace BackgroundSwitcher
{
	public static class VladUserTokens
	{
		/// <summary>
		/// One cached entry. Id is the hash from HashCredentials, UserToken is the cached value,
		/// and WhenStored is the local time it was saved, which FindUserToken uses for expiry.
		/// </summary>
		public class VladUserToken : XmlBase
		{
			public VladUserToken()
			{
			}

			public VladUserToken(string id, string userToken, DateTime rightNow)
			{
				Id = id;
				UserToken = userToken;
				WhenStored = rightNow;
			}

			public string Id;
			public string UserToken;
			public DateTime WhenStored;
		};

		/// <summary>
		/// Wraps the token list for XML persistence, as a UserTokens element with one UserToken
		/// child per entry.
		/// </summary>
		private class VladUserTokenMap : XmlBase
		{
			public List<VladUserTokens.VladUserToken> Map = new List<VladUserTokens.VladUserToken>();

			public override void LoadFromXml(XmlNode node)
			{
				Map = LoadListFromXML<VladUserTokens.VladUserToken>(node, "UserTokens", "UserToken");
			}

			public override void SaveToXml(XmlDocument doc, XmlNode root_node)
			{
				Append(doc, root_node, "UserTokens", "UserToken", true, Map.ToArray());
			}
		};

		/// <summary>
		/// Null until the first LoadMap call, then reused for the life of the process, so the file
		/// is read at most once.
		/// </summary>
		private static VladUserTokenMap _map;

		//  ================================================================================================
		public static string FindUserToken(string email, string password)
		{
			LoadMap();

			string credential_hash = HashCredentials(email, password);
			foreach (VladUserTokens.VladUserToken user_token in _map.Map)
			{
				if (string.Compare(credential_hash, user_token.Id, StringComparison.OrdinalIgnoreCase) == 0)
				{
					// The test is >=, so expiry comes after exactly one day: a token stored at
					// 09:00 yesterday is already stale at 09:00 today.
					if ((DateTime.Now - user_token.WhenStored) >= new TimeSpan(1, 0, 0, 0))
					{
						// Our user token is out of date, we need a new one
						return null;
					}

					return user_token.UserToken;
				}
			}

			return null;
		}

		//  ================================================================================================
		public static void StoreSessionKey(string email, string password, string userToken)
		{
			LoadMap();

			string credential_hash = HashCredentials(email, password);

			// Remove old one (if any)
			foreach (VladUserTokens.VladUserToken token in _map.Map)
			{
				if (string.Compare(credential_hash, token.Id, StringComparison.Ordinal) == 0)
				{
					// The break straight after Remove is required, because changing the list
					// inside foreach would make the next iteration throw. At most one entry per
					// hash is removed.
					_map.Map.Remove(token);
					break;
				}
			}

			// This will delete it from our list but not save the blank to file
			if (!string.IsNullOrEmpty(userToken))
			{
				// Stamped with local time to match the DateTime.Now comparison in FindUserToken.
				_map.Map.Add(new VladUserToken(credential_hash, userToken, DateTime.Now));
			}

			SaveMap();
		}

		//  ================================================================================================
		public static void ClearAllSessionKeys()
		{
			// LoadMap runs first so _map is non-null before Clear and SaveMap.
			LoadMap();

			_map.Map.Clear();

			SaveMap();
		}

		//  ================================================================================================
		private static string HashCredentials(string email, string password)
		{
			using (SHA256 sha = SHA256.Create())
			{
				// SHA-256 yields 32 bytes. BitConverter gives "AB-CD-..." and removing the dashes
				// leaves 64 uppercase hex characters, the Id format that is stored and compared.
				byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(email + "_" + password));
				return BitConverter.ToString(hash).Replace("-", string.Empty);
			}
		}

		//  ================================================================================================
		private static void LoadMap()
		{
			// _map is assigned before reading, so a missing, unreadable or malformed file leaves
			// an empty map, and the read is not retried on later calls.
			if (_map == null)
			{
				_map = new VladUserTokenMap();

				try
				{
					if (File.Exists(Globals.VladUserTokenMapFile))
					{
						XmlDocument doc = new XmlDocument();

						doc.Load(Globals.VladUserTokenMapFile);

						_map.LoadFromXml(doc.DocumentElement);
					}
				}
				catch
				{
				}
			}
		}

		//  ================================================================================================
		private static void SaveMap()
		{
			try
			{
				// Start from the empty template document and then save
				XmlDocument doc = new XmlDocument();

				// The file is rebuilt from the template plus the full list and overwritten. Any
				// error is ignored, and the in-memory map keeps the change.
				doc.LoadXml(URLsAndKeys.VladUserTokensXML);

				_map.SaveToXml(doc, doc.DocumentElement);

				doc.Save(Globals.VladUserTokenMapFile);
			}
			catch
			{
			}
		}
	}
}
