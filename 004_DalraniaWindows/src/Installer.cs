using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Dalrania.Windows
{
  /// <summary>
  /// Reads what Windows Installer records in the registry about installed products.
  /// </summary>
  public static class Installer
  {
    /// <summary>
    /// Product codes filed under each upgrade code, as packed GUIDs.
    /// </summary>
    internal const string UpgradeCodesPath = @"SOFTWARE\Classes\Installer\UpgradeCodes";
    /// <summary>
    /// Each installed product's name and version, under its product code.
    /// </summary>
    internal const string UninstallPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

    /// <summary>
    /// True when Windows Installer has a product of this upgrade code installed.
    /// </summary>
    public static bool IsUpgradableProductInstalled( Guid upgradeCode )
    {
      return InstalledProduct.FromUpgradeCode( upgradeCode ) != null;
    }

    /// <summary>
    /// The product codes Windows Installer files under an upgrade code.
    /// </summary>
    internal static IList<Guid> GetRelatedProductCodes( Guid upgradeCode )
    {
      List<Guid> productCodes = new List<Guid>();
      using( RegistryKey key = Registry.LocalMachine.OpenSubKey( UpgradeCodesPath + @"\" + PackGuid( upgradeCode ) ) )
      {
        if( key != null )
        {
          foreach( string name in key.GetValueNames() )
          {
            if( name.Length == 32 )
              productCodes.Add( UnpackGuid( name ) );
          }
        }
      }
      return productCodes;
    }

    /// <summary>
    /// Windows Installer's packed form of a GUID: the first three groups reversed, then each byte
    /// of the rest with its two hex digits swapped. {12345678-ABCD-EF01-2345-6789ABCDEF01} becomes
    /// 87654321DCBA10FE32547698BADCFE10.
    /// </summary>
    internal static string PackGuid( Guid guid )
    {
      string hex = guid.ToString( "N" ).ToUpperInvariant();
      char[] packed = new char[32];
      int[] groups = { 8, 4, 4, 2, 2, 2, 2, 2, 2, 2, 2 };
      int start = 0;
      foreach( int length in groups )
      {
        for( int i = 0; i < length; i++ )
          packed[start + i] = hex[start + length - 1 - i];
        start += length;
      }
      return new string( packed );
    }

    /// <summary>
    /// Packing is its own inverse.
    /// </summary>
    internal static Guid UnpackGuid( string packed )
    {
      return new Guid( PackGuid( new Guid( packed ) ) );
    }
  }
}
