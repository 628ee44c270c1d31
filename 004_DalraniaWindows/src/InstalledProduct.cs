using System;
using Microsoft.Win32;

namespace Dalrania.Windows
{
  /// <summary>
  /// A product as Windows Installer recorded its installation.
  /// </summary>
  public class InstalledProduct
  {
    private InstalledProduct( Guid productCode, string productName, Version productVersion )
    {
      ProductCode = productCode;
      ProductName = productName;
      ProductVersion = productVersion;
    }

    public Guid ProductCode { get; private set; }
    public string ProductName { get; private set; }
    public Version ProductVersion { get; private set; }

    /// <summary>
    /// The installed product of an upgrade code with the highest version, or null when none is
    /// installed.
    /// </summary>
    public static InstalledProduct FromUpgradeCode( Guid upgradeCode )
    {
      InstalledProduct result = null;
      foreach( Guid productCode in Installer.GetRelatedProductCodes( upgradeCode ) )
      {
        using( RegistryKey key = Registry.LocalMachine.OpenSubKey( Installer.UninstallPath + @"\" + productCode.ToString( "B" ).ToUpperInvariant() ) )
        {
          if( key == null )
            continue;
          InstalledProduct product = new InstalledProduct( productCode, (string)key.GetValue( "DisplayName" ), new Version( (string)key.GetValue( "DisplayVersion", "0.0" ) ) );
          if( result == null || product.ProductVersion > result.ProductVersion )
            result = product;
        }
      }
      return result;
    }
  }
}
