/*
 * Holds the locally installed database version as three string parts, an API version text and
 * several dates, and reads and writes them as a single headerless line in rvsversion.csv. Columns
 * are bound by position through the Index attributes on RvsVersionString, so SaveAsCsv must emit
 * the fields in that same order. Calendar dates use dd.MM.yyyy and the two extract timestamps use
 * yyyy-MM-dd HH:mm:ss,fff, both with invariant culture, so a save followed by a read returns the
 * same values to the millisecond. GetLastUpdate reduces the two extract timestamps to the one date
 * that update checks compare against.
 */
using Infrastructure;
using LogServices;
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using Infrastructure.FileServices;
using CsvHelper;

namespace RVSCockpit.Models.RVS15Version
{
    using System.Security;
    using CsvHelper.Configuration;
    using CsvHelper.Configuration.Attributes;
    using Infrastructure.Services;

    /// <summary>
    /// Inhalt der RVS-Daten
    /// </summary>
    public class RvsVersion
    {

        /// <summary>
        /// Day-only pattern for the release date and the two date-only extract fields; a
        /// non-matching field reads back as DateTime.MinValue.
        /// </summary>
        private const string pattern = "dd.MM.yyyy";

        /// <summary>
        /// Millisecond timestamp pattern for the two extract timestamps; the comma before the
        /// milliseconds must be present, so a value with seconds but no ,fff part fails and becomes
        /// MinValue.
        /// </summary>
        private const string patternTs = "yyyy-MM-dd HH:mm:ss,fff";

        /// <summary>
        /// Version starts as 0.0.0; all dates stay MinValue and AvsApiVersion stays null.
        /// </summary>
        public RvsVersion()
        {
            Major = "0";
            Minor = "0";
            Build = "0";
        }

        /// <summary>
        /// Only Major, Minor and Build are taken from the given version; other fields keep their
        /// defaults.
        /// </summary>
        public RvsVersion(Version version)
        {
            Version = version;
        }

        /// <summary>
        /// Version der RVS
        /// </summary>
        private string _Major;

        /// <summary>
        /// Version der RVS
        /// </summary>
        private string _Minor;

        /// <summary>
        /// Version der RVS
        /// </summary>
        private string _Build;

        /// <summary>
        /// Version der RVS
        /// </summary>
        public string Major
        {
            get { return _Major; }
            set { this._Major = value; }
        }

        ///  <summary>
        /// Version der RVS
        /// </summary>
        public string Minor
        {
            get { return _Minor; }
            set { this._Minor = value; }
        }

        /// <summary>
        /// Version der RVS
        /// </summary>
        public string Build
        {
            get { return _Build; }
            set { this._Build = value; }
        }

        /// <summary>
        /// Datum, zu dem die Datenbankstruktur oder ein Vorschriftenhintergrundbild aktualisiert wurde.
        /// </summary>
        public DateTime LastRvsUpdateDate { get; set; }

        /// <summary>
        /// Kept as text from column 4 and written back unchanged; it plays no part in Version or
        /// Equals.
        /// </summary>
        public string AvsApiVersion { get; set; }

        /// <summary>
        /// Datum, zu dem die Vorschriftentexte letztmalig aktualisiert wurden.
        /// </summary>
        public DateTime LastGesamtAuszugDatum { get; set; }

        /// <summary>
        /// Date-only form of the delta extract from column 6; GetLastUpdate and Equals use the
        /// timestamp properties instead.
        /// </summary>
        public DateTime LastDeltaAuszugDatum { get; set; }

        /// <summary>
        /// Datum, zu dem die Vorschriftentexte letztmalig aktualisiert wurden.
        /// </summary>
        public DateTime LastGesamtAuszug { get; set; }

        /// <summary>
        /// Millisecond timestamp of the last delta extract, column 8; MinValue means none is
        /// recorded.
        /// </summary>
        public DateTime LastDeltaAuszug { get; set; }

        /// <summary>
        /// Letztes Datum einer maschinellen Aktualisierung in die RVS-Datenbanken (MinValue für ungültig).
        /// </summary>
        public DateTime GetLastUpdate()
        {
            // Without a full extract the result is MinValue even if a delta timestamp exists, so
            // callers treat the data as missing.
            if (LastGesamtAuszug == DateTime.MinValue)
            {
                return DateTime.MinValue;
            }

            // A full extract with no delta yet reports the full extract's timestamp.
            if (LastDeltaAuszug == DateTime.MinValue)
            {
                return LastGesamtAuszug;
            }

            // Otherwise the later of the two, e.g. a delta taken after the full extract wins.
            return LastGesamtAuszug > LastDeltaAuszug ? LastGesamtAuszug : LastDeltaAuszug;
        }

        /// <summary>
        /// Any null or empty part yields 0.0.0; otherwise System.Version parses the joined text and
        /// throws if a part is not numeric. The setter stores only three components, so a revision
        /// is lost.
        /// </summary>
        public Version Version
        {
            get
            {
                string sVersion = $"{Major}.{Minor}.{Build}";

                if (string.IsNullOrEmpty(Major) || string.IsNullOrEmpty(Minor) || string.IsNullOrEmpty(Build))
                {
                    return new Version("0.0.0");
                }

                return new Version(sVersion);
            }
            set
            {
                Major = value.Major.ToString();
                Minor = value.Minor.ToString();
                Build = value.Build.ToString();
            }
        }

        /// <summary>
        /// Get csv file content
        /// </summary>
        /// <param name="sourcePath">Filename of csv file</param>
        /// <returns>RvsVersion object read from the csv file</returns>
        public static RvsVersion ReadFromCsv(string sourcePath)
        {
            // A logger is used only when a service locator provider is set, so reading also works
            // without one.
            ILogService log = null;
            if (ServiceLocator.IsLocationProviderSet)
            {
                log = ServiceLocator.Current.GetInstance<ILogService>();
            }

            // Defaults returned when the file is missing; the date-only extract fields and
            // AvsApiVersion are not set here and stay MinValue and null.
            RvsVersion rvsVersion = new RvsVersion
            {
                Major = "0",
                Minor = "0",
                Build = "0",
                LastRvsUpdateDate = DateTime.MinValue,
                LastDeltaAuszug = DateTime.MinValue,
                LastGesamtAuszug = DateTime.MinValue
            };

            string fn = Path.Combine(sourcePath, ModelCommon.FnRvsVersionCsv);
            if (!FileService.Exists(fn))
            {
                return rvsVersion;
            }

            using (var streamR = new StreamReader(fn))
            {
                // No header row is expected; with MissingFieldFound set to null a shorter line
                // leaves the trailing properties null, which then parse to MinValue.
                CsvConfiguration configuration = new CsvConfiguration(CultureInfo.InvariantCulture) { HasHeaderRecord = false, MissingFieldFound = null };
                using (CsvReader csv = new CsvReader(streamR, configuration))
                {
                    // Only the first line is read.
                    csv.Read();
                    RvsVersionString v = csv.GetRecord<RvsVersionString>();

                    log?.Information(LogItem.Create("{@RvsVersion}", v));

                    // Version parts are copied as text without checks; invalid text only fails
                    // later, when Version is read.
                    rvsVersion.Major = v.Major;
                    rvsVersion.Minor = v.Minor;
                    rvsVersion.Build = v.Build;
                    rvsVersion.AvsApiVersion = v.ApiVersion;
                    // Each field is parsed on its own; a failure sets just that property to
                    // default(DateTime) without affecting the others.
                    rvsVersion.LastRvsUpdateDate = DateTime.TryParseExact(v.LastRvsUpdateDate, pattern, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime datum) ? datum : default(DateTime);
                    rvsVersion.LastGesamtAuszugDatum = DateTime.TryParseExact(v.LastGesamtAuszugDatum, pattern, CultureInfo.InvariantCulture, DateTimeStyles.None, out datum) ? datum : default(DateTime);
                    rvsVersion.LastDeltaAuszugDatum = DateTime.TryParseExact(v.LastDeltaAuszugDatum, pattern, CultureInfo.InvariantCulture, DateTimeStyles.None, out datum) ? datum : default(DateTime);
                    rvsVersion.LastGesamtAuszug = DateTime.TryParseExact(v.LastGesamtAuszugTimestamp, patternTs, CultureInfo.InvariantCulture, DateTimeStyles.None, out datum) ? datum : default(DateTime);
                    rvsVersion.LastDeltaAuszug = DateTime.TryParseExact(v.LastDeltaAuszugTimestamp, patternTs, CultureInfo.InvariantCulture, DateTimeStyles.None, out datum) ? datum : default(DateTime);
                    return rvsVersion;
                }
            }
        }

        /// <summary>
        /// Datum als Tag, Monat, Jahr behandeln.
        /// </summary>
        private static DateTime GetDate(string field)
        {
            // Parses with the de-DE short date pattern so the result does not depend on the
            // machine culture; on failure the returned value is DateTime.MinValue.
            ILogService log = null;
            if (ServiceLocator.IsLocationProviderSet)
            {
                log = ServiceLocator.Current.GetInstance<ILogService>();
            }
            CultureInfo d = new CultureInfo("de-DE");
            bool rc = DateTime.TryParseExact(field, d.DateTimeFormat.ShortDatePattern, d, DateTimeStyles.None, out DateTime date);
            log?.Information(LogItem.Create($"Datum parsed: {date}; rc={rc}; Culture={CultureInfo.CurrentCulture.Name}"));
            return date;
        }

        /// <summary>
        /// Sind die Stammdaten im angegebenen Pfad vorhanden?
        /// </summary>
        /// <param name="csvPath">Standardgeneriertes cockpit-Verzeichnis rvsmaster\{rvsversion.csv}</param>
        public static bool CsvExists(string csvPath)
        {
            // Looks for rvsversion.csv inside the given directory.
            string fn = Path.Combine(csvPath, ModelCommon.FnRvsVersionCsv);
            return FileService.Exists(fn);
        }

        /// <summary>
        /// Writes the nine fields in the same order as Index 0 to 8 and without a header, matching
        /// ReadFromCsv. MinValue dates are written in the same patterns and read back as MinValue.
        /// </summary>
        public void SaveAsCsv(string destinationPath)
        {
            List<string> parts = new List<string>
            {
                Major.Quote(),
                Minor.Quote(),
                Build.Quote(),
                LastRvsUpdateDate.ToString(pattern, CultureInfo.InvariantCulture).Quote(),
                AvsApiVersion.Quote(),
                LastGesamtAuszugDatum.ToString(pattern, CultureInfo.InvariantCulture).Quote(),
                LastDeltaAuszugDatum.ToString(pattern, CultureInfo.InvariantCulture).Quote(),
                LastGesamtAuszug.ToString(patternTs, CultureInfo.InvariantCulture).Quote(),
                LastDeltaAuszug.ToString(patternTs, CultureInfo.InvariantCulture).Quote()
            };
            string message = string.Join(",", parts);

            var fn = destinationPath;
            // A path ending in .csv, ignoring case, is the target file; any other path is treated
            // as a directory that receives rvsversion.csv.
            if (!fn.ToLower().EndsWith(".csv"))
            {
                fn = Path.Combine(destinationPath, ModelCommon.FnRvsVersionCsv);
            }

            FileService.WriteAllLines(fn, new string[] { message });
        }

        /// <summary>
        /// Equal when version, both extract timestamps and LastRvsUpdateDate match; the date-only
        /// extract fields and AvsApiVersion are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            var rvsVersion = obj as RvsVersion;
            if (rvsVersion != null)
            {

                if ((rvsVersion.Version == Version) && (rvsVersion.LastGesamtAuszug == LastGesamtAuszug)
                                                    && (rvsVersion.LastDeltaAuszug == LastDeltaAuszug) && (rvsVersion.LastRvsUpdateDate == LastRvsUpdateDate))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns object.ToString, i.e. the type's full name, not the version.
        /// </summary>
        public override string ToString()
        {
            return base.ToString();
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// Column positions here fix the layout of rvsversion.csv and must stay in step with the order
    /// of the parts list in SaveAsCsv.
    /// </summary>
    internal class RvsVersionString
    {
        [Index(0)]
        public string Major { get; set; }

        [Index(1)]
        public string Minor { get; set; }

        [Index(2)]
        public string Build { get; set; }

        [Index(3)]
        public string LastRvsUpdateDate { get; set; }

        [Index(4)]
        public string ApiVersion { get; set; }

        [Index(5)]
        public string LastGesamtAuszugDatum { get; set; }

        [Index(6)]
        public string LastDeltaAuszugDatum { get; set; }

        [Index(7)]
        public string LastGesamtAuszugTimestamp { get; set; }

        [Index(8)]
        public string LastDeltaAuszugTimestamp { get; set; }
    }

}
