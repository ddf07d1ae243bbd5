/*
 * Stores and reads string values in the Windows credential locker under one fixed resource name,
 * with each key used as the user name. A null or empty value removes the entry instead of storing
 * it. Every failure is swallowed, so reads return null for a missing key or any error.
 */
using Windows.Security.Credentials;
using System.Collections.Generic;

namespace BackgroundSwitcher
{
  public class KeychainHelper
  {
    private static string ServiceName = "Desktop Photo Rotator";

    public static void StoreKeyValue(string key, string value)
    {
      try
      {
        var vault = new PasswordVault();
        if (string.IsNullOrEmpty(value) == true)
        {
          try
          {
            var cred = vault.Retrieve(ServiceName, key);
            vault.Remove(cred);
          }
          catch
          {
          }
        }
        else
        {
          var cred = new PasswordCredential(ServiceName, key, value);
          vault.Add(cred);
        }
      }
      catch
      {
      }
    }

    public static string GetKeysValue(string key)
    {
      try
      {
        var vault = new PasswordVault();
        try
        {
          var cred = vault.Retrieve(ServiceName, key);
          cred.RetrievePassword();
          return cred.Password;
        }
        catch
        {
        }
      }
      catch
      {
      }
      return null;
    }
  }
}
