/*
 * Holds compile-time string constants for product identity, version text, identifier prefixes and
 * a registry key path, with no logic or state.
 */
namespace BelneLia
{
    class ABEVersionInfo
    {
        public const string CompanyName = "Northwind Process Software Ltd.";
        public const string LegalTrademark = "BelneLia is a registered trademark of Northwind Process Software Ltd.";
        public const string LegalCopyright = "Copyright © Northwind Process Software Ltd." + "Copyright 2002-2020";
        public const string DisplayVersionName = "V12";
        public const string ProductName = "Northwind Basic Engineering V12";
        public const string FileVersion = "380.0.0.320";
        /// <summary>
        /// Being const, these prefixes are copied into each assembly that uses them at compile
        /// time, so changing one needs those users rebuilt.
        /// </summary>
        public const string guidLibraryPrefix = "38000000";
        public const string guidInterfacePrefix = "380001";
        public const string guidCoClassPrefix = "380003";
        public const string versionSuiteMajorMinor = "380";
        public const string versionSuiteMajorDotMinor = "38.0";
        /// <summary>
        /// The verbatim path ends in a backslash, so a subkey name can be appended directly.
        /// </summary>
        public const string registryKeyPath = @"Software\BelneLia\Aspen Basic Engineering\";
    }
}
