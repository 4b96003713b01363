/*
 * Holds product and build identification strings as compile-time constants, read through the type
 * name without needing an instance.
 */
namespace Talvivel
{
    public class Version
    {
        public Version()
        {
        }

        public const string PRODUCT_VERSION = "8.70.0266";
        public const string BUILD_DATE = "Apr 21 2023";
        public const string BUILD_TIME = "11:10:40";
        public const string COMPANY_NAME = "Milero, Inc.";
        public const string PRODUCT_NAME = "Milero Server Backup Director";
        /// <summary>
        /// Begins with a space, so it can be appended directly to another string with no separator.
        /// </summary>
        public const string PROCESS_TYPE = " (64-bit)";
        public const string COPYRIGHT_TEXT = "Copyright 2023 Milero, Inc.";
    }
}
