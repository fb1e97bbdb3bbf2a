using System.Text;
using System.Xml.Serialization;

namespace RVSCockpit.Models.RVS15Version
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;
    using System.Xml;

    using Infrastructure.FileServices;

    using LogServices;

    using CommonServiceLocator;

    using XmlServices;

    /// <summary>
    /// Daten aus der Datei RvsUpdateInfo.xml
    /// 
    /// Aus dieser Datei ermittelt die RVS5PasswortSoftware, ob sich die Datenbank seit den letzten Updates verändert hat.
    ///  
    /// </summary>
    /// <remarks>
    /// Die RvsUpdateInfo wird aus der RvsVersion berechnet und über GenerateRvsUpdateInfo von Cockpit angelegt.
    /// RvsVersion und RvsUpdateInfo weisen jeweils ein getter-only-Objekt Version auf, das hier doppelt besteht. 
    /// </remarks>
    [Serializable]
    public class RvsUpdateInfo : XmlService
    {
        /// <summary>
        /// RvsUpdateinformationen für den Downlooad erzeugen.
        /// </summary>
        /// <param name="version">Versinsinformationen für das Versionsobjekt.</param>
        public RvsUpdateInfo(RvsVersion version) : this()
        {
            Id = Guid.NewGuid().ToString();
            RvsDbDate = version.LastRvsUpdateDate;
            RvsDatenDbDate = (version.LastGesamtAuszug > version.LastDeltaAuszug) ? version.LastGesamtAuszug : version.LastDeltaAuszug;
            RvsDbVersion = version.Version.ToString();
        }

        public string Hash { get; set; }

        public string Id { get; set; }

        public string RvsDbVersion { get; set; }

        public DateTime RvsDbDate { get; set; }

        public DateTime RvsDatenDbDate { get; set; }

        public DateTime CreatedTimeStamp { get; set; }

        public string DownloadUrlToDb { get; set; }

        public string RvsFileHash { get; set; }

        public string RvsDatenFileHash { get; set; }

        public bool ReychsSpezifisch { get; set; }

        public int ReychsNr { get; set; }

        public string Comment { get; set; }

        [XmlIgnore]
        public Version Version => new Version(RvsDbVersion);

        public void SaveAsXml(string filename,
#if NET45
            [System.Runtime.CompilerServices.CallerFilePath] string sourceFile = null,
            [System.Runtime.CompilerServices.CallerMemberName] string sourceMember = null,
            [System.Runtime.CompilerServices.CallerLineNumber] int sourceLine = 0)
#else
            [CallerFilePath] string sourceFile = null,
            [CallerMemberName] string sourceMember = null,
            [CallerLineNumber] int sourceLine = 0)
#endif
        {

            if (ServiceLocator.IsLocationProviderSet)
            {
                var log = ServiceLocator.Current.GetInstance<ILogService>();
                log?.Information(LogItem.Create("SaveXml called from"), sourceFile, sourceMember, sourceLine);
                log.Information(LogItem.Create("{@RvsUpdateInfo}", this));

            }

            string plainRvsUpdateInfo = GetXmlString();

            // Datei Konfigurationsfile.
            FileService.WriteAllText(filename, plainRvsUpdateInfo);
        }

        private string GetXmlString()
        {
            string body = GetString();
            Hash = GenerateMessageBodyHash(body);

            return this.GetXmlString(this);
        }

        private string GetString()
        {
            // Dates are written the German way on every machine, so the hash doesn't depend on its culture.
            FormattableString res = $"{Id}{RvsDbVersion}{RvsDbDate:G}{RvsDatenDbDate:G}{CreatedTimeStamp}{DownloadUrlToDb}{RvsFileHash}{RvsDatenFileHash}{ReychsSpezifisch}{ReychsNr:D3}{Comment}";
            return res.ToString(new CultureInfo("de-DE"));
        }

        /// <summary>
        /// Deserialisieren des XMLs
        ///
        /// https://stackoverflow.com/questions/1967925/how-to-convert-xml-to-object-in-c-sharp
        /// https://stackoverflow.com/questions/49206020/the-xml-document-is-invalid-for-function-method
        /// 
        /// </summary>
        /// <param name="xml">Inhalt der Datei</param>
        /// <returns>Vorlage als Objekt</returns>
        public static RvsUpdateInfo Deserialize(string xml)
        {
            StringReader strReader = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(RvsUpdateInfo));
                strReader = new StringReader(xml);


                using (var reader = XmlReader.Create(strReader, null))
                {
                    var result = (RvsUpdateInfo)serializer.Deserialize(reader);
                    string hash = GenerateMessageBodyHash(result.GetString());
                    if (result.Hash != hash)
                    {
                        return null;
                    }

                    var log = ServiceLocator.Current.GetInstance<ILogService>();
                    log?.Information(LogItem.Create("{@RvsUpdateInfo}", result));
                    return result;
                }
            }
            finally
            {
                strReader?.Dispose();
            }

        }

        /// <summary>
        /// Deserialisert eine XML-Datei in ein RvsUpdateInfo-Objekt
        /// </summary>
        /// <param name="filename">full path and filename to the xml file.</param>
        /// <returns>RvsUpdateInfo object that is serialized from the xml file content</returns>
        public static new RvsUpdateInfo ToDocument(string filename)
        {

            var log = ServiceLocator.Current.GetInstance<ILogService>();
            try
            {
                return XmlService.ToDocument<RvsUpdateInfo>(filename);
            }
            catch (Exception ex)
            {
                log.Error(ex, LogItem.Create("Fehler beim Deserialisieren von " + filename));
                return null;
            }
        }


        public RvsUpdateInfo() : base()
        {
            RvsDbVersion = "0.0.0";
        }

        /// <summary>
        /// Hash über die Nachricht erstellen
        /// </summary>
        /// <remarks>Kopiert nach Infrastructure.Services.ExtensionMethods.GenerateMessageBodyHash von Cockpit im Rahmen von !251</remarks>
        /// <param name="data">Eine eindeutige alphanumerische Reihenfolge von Daten.</param>
        /// <returns>Base64-codierter SHA256-Hash</returns>
        private static string GenerateMessageBodyHash(string data)
        {
            //Imagine there is a salt here! (pun intended)
            // z.Zt. von Infrastructure.Services.GenerateMessageBodyHash nach hier kopiert.

            string salt = "<MESSAGE_HASH_SALT>";

            //Data as well as salt shouldn't be null or empty. If it is null => ... error handling
            string sData = $"{salt}{data}";

            //Encrypt: convert salted data to utf8 byte array and pass it to SHA265Managed object.
            //CAUTION! The SHA256Managed object is IDisposable!
            byte[] utf8Text = Encoding.UTF8.GetBytes(sData);
            using (SHA256Managed sha256 = new SHA256Managed())
            {
                //Convert encrypted result to Base64 String and pass it to please-store-me method :-)
                return Convert.ToBase64String(sha256.ComputeHash(utf8Text));
            }
        }
    }
}
