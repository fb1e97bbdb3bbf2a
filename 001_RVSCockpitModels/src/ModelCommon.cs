using System;
using System.Security.Cryptography;
using System.Text;

namespace RVSCockpit.Models
{
    public static class ModelCommon
    {

        public const long MaxFileSize = 52428800;

        public const string FnRvsDb = "rvs.fmpur";

        public const string FnRvsAltDb = "rvsAlt.fmpur";

        public const string FnRvsUpdateCsv = "rvsupdate.csv";

        public const string FnRvsVersionCsv = "rvsversion.csv";

        public const string FnAvsUpdateCsv = "UpdateInfo.csv";

        public const string ZipExtension = "zip";

        public const string BakExtension = "bak";

        public const string FnBackupId = "BackupId.xml";

        public const string FnExportId = "ExportId.xml";

        public const string fmExportExtension = "fmExport";

        public const string FmExportFilter = "RVS Datenbank-Export(*." + fmExportExtension + ")|*." + fmExportExtension;

        /// <summary>
        /// Gesetzlich vorgeschriebene Länge für Admin Passwort.
        /// </summary>
        public const int MinimumPasswordLength = 8;



        /// <summary>
        /// Public available salt: none of the data is exposed
        /// </summary>
        public static string GenerateMessageBodyHash(this string data)
        {
            //Imagine there is a salt here! (pun intended)
            // z.Zt. von Infrastructure.Services.GenerateMessageBodyHash nach hier kopiert.

            string salt = "<MESSAGE_HASH_SALT>";

            //Data as well as salt shouldn't be null or empty. If it is null => ... error handling
            string sData = $"{salt}{data}";

            //Encrypt: convert salted data to utf8 byte array and pass it to SHA265Managed object.
            //CAUTION! The SHA256Managed object is IDisposable!
            byte[] utf8text = Encoding.UTF8.GetBytes(sData);
            using (SHA256Managed sha256 = new SHA256Managed())
            {
                //Convert encrypted result to Base64 String and pass it to please-store-me method :-)
                return Convert.ToBase64String(sha256.ComputeHash(utf8text));
            }
        }

    }
}
