/*
 * Carries the published database version as three string parts plus two update dates and three
 * flags, and stores them as one header row and one data row in rvsupdate.csv. ReadFromCsv maps
 * columns by header name through RvsUpdateMap and falls back to zero version and MinValue dates
 * when the file is absent, while SaveAsCsv writes the same columns in HeadlineItems order.
 * SetRvsUpdate compares the object against a local RvsVersion to set the two update flags, and
 * ResetRvsUpdate clears them. Both directions use the dd.MM.yyyy pattern with invariant culture,
 * so saved dates read back to the same day.
 */
namespace RVSCockpit.Models.RVS15Version
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using CsvHelper;
    using CsvHelper.Configuration;
    using CsvHelper.Configuration.Attributes;
    using Infrastructure.FileServices;
    using Infrastructure.Services;
    using LogServices;

    using CommonServiceLocator;

    /// <summary>
    /// Daten aus der Datei RvsUpdate.csv
    /// 
    /// Aus dieser Datei ermittelt die RVS5PasswortSoftware, ob sich die Datenbank seit den letzten Updates verändert hat.
    ///  
    /// </summary>
    public class RvsUpdate
    {
        /// <summary>
        /// Day-only pattern used for both dates on read and write; a field with a time part or
        /// another order fails TryParseExact and becomes DateTime.MinValue.
        /// </summary>
        private const string pattern = "dd.MM.yyyy";
        private const string patternTs = "yyyy-MM-dd HH:mm:ss,fff";

        /// <summary>
        /// Starting from "0" parts makes Version return 0.0.0; dates stay MinValue and all flags
        /// false.
        /// </summary>
        public RvsUpdate()
        {
            Major = "0";
            Minor = "0";
            Build = "0";
        }

        /// <summary>
        /// Takes the version parts from the download info's parsed version, so RvsDbVersion must
        /// hold a valid version string or this constructor throws.
        /// </summary>
        public RvsUpdate(RvsUpdateInfo downloadInfo)
        {
            Major = downloadInfo.Version.Major.ToString();
            Minor = downloadInfo.Version.Minor.ToString();
            Build = downloadInfo.Version.Build.ToString();
            LastRvsUpdateDate = downloadInfo.RvsDbDate;
            LastRvsDatenUpdateDate = downloadInfo.RvsDatenDbDate;
        }

        /// <summary>
        /// The data date is GetLastUpdate of the local version, i.e. the later extract timestamp,
        /// or MinValue when no full extract is recorded.
        /// </summary>
        public RvsUpdate(RvsVersion version)
        {
            Major = version.Major;
            Minor = version.Minor;
            Build = version.Build;
            LastRvsDatenUpdateDate = version.GetLastUpdate();
            LastRvsUpdateDate = version.LastRvsUpdateDate;
        }

        /// <summary>
        /// Version der RVS
        /// </summary>
        public string Major { get; set; }

        ///  <summary>
        /// Version der RVS
        /// </summary>
        public string Minor { get; set; }

        /// <summary>
        /// Version der RVS
        /// </summary>
        public string Build { get; set; }

        /// <summary>
        /// Datum, zu dem die Datenbankstruktur oder ein Vorschriftenhintergrundbild aktualisiert wurde.
        /// </summary>
        public DateTime LastRvsUpdateDate { get; set; }

        /// <summary>
        /// Datum, zu dem die Vorschriftentexte letztmalig aktualisiert wurden.
        /// </summary>
        public DateTime LastRvsDatenUpdateDate { get; set; }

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
        /// Only RvsDbUpdate is considered here, so this getter returns either UpdateRVS15 or
        /// NothingToDo; the data flag has no effect on it.
        /// </summary>
        public UpdateStrategy RvsUpdateStrategy
        {
            get
            {
                if (RvsDbUpdate)
                {
                    return UpdateStrategy.UpdateRVS15;
                }

                return UpdateStrategy.NothingToDo;

            }
        }

        /// <summary>
        /// Several names share one underlying value, e.g. NeedToUpdate equals UpdateRVS15, so
        /// comparisons and switch cases treat aliases as the same member.
        /// </summary>
        public enum UpdateStrategy
        {
            NothingToDo = 0,
            UpdateRVS15 = 1,
            UpdateDaten = 2,
            UpdateBoth = 3,
            NoStrategy = NothingToDo, PreventGeneralUpdate = NothingToDo,
            Rvs15Update = UpdateRVS15, NeedToUpdate = UpdateRVS15, ProgramLocalUpdateOnly = UpdateRVS15,
            DatenUpdate = UpdateDaten,
            Data14Update = UpdateBoth, ProgramLocalAndRemoteUpdateOnOwnRayn = UpdateBoth
        }

        public bool RvsDbUpdate { get; set; }

        public bool RvsDbDatenUpdate { get; set; }

        public bool IsTestEnvironment { get; set; }

        /// <summary>
        /// Checks for rvsupdate.csv inside the given directory, not for a full file path.
        /// </summary>
        public static bool CsvExists(string csvPath)
        {
            var fn = Path.Combine(csvPath, ModelCommon.FnRvsUpdateCsv);
            return FileService.Exists(fn);
        }

        /// <summary>
        /// Get csv file content
        /// </summary>
        /// <param name="sourcePath">Filename of csv file</param>
        /// <returns>RvsUpdate object read from the csv file</returns>
        public static RvsUpdate ReadFromCsv(string sourcePath)
        {
            // Returned unchanged when the file is missing, so callers always get an object with
            // version 0.0.0 and both flags false in that case.
            RvsUpdate rvsUpdate = new RvsUpdate
            {
                Major = "0",
                Minor = "0",
                Build = "0",
                LastRvsUpdateDate = DateTime.MinValue,
                LastRvsDatenUpdateDate = DateTime.MinValue,
                RvsDbDatenUpdate = false,
                RvsDbUpdate = false
            };

            var fn = Path.Combine(sourcePath, ModelCommon.FnRvsUpdateCsv);
            if (!FileService.Exists(fn))
            {
                return rvsUpdate;
            }

            var log = ServiceLocator.Current.GetInstance<ILogService>();
            using (var streamR = new StreamReader(fn))
            {
                // A header row is required because RvsUpdateMap is bound by column name; with
                // MissingFieldFound set to null, absent columns leave the matching map property
                // null instead of throwing.
                CsvConfiguration configuration = new CsvConfiguration(CultureInfo.InvariantCulture) { HasHeaderRecord = true, MissingFieldFound = null };
                using (CsvReader csv = new CsvReader(streamR, configuration))

                {
                    // Only the first data row is read; any further rows are ignored.
                    csv.Read();
                    RvsUpdateMap v = csv.GetRecord<RvsUpdateMap>();
                    // Aktuell 1.5.1.0
                    rvsUpdate.Version = new Version($"{v.VersDB}.{v.VersDBsub}.{v.VersDBsub2}");
                    // A date that fails the exact pattern, including an empty or null field,
                    // becomes default(DateTime), the same MinValue used when the file is missing.
                    rvsUpdate.LastRvsUpdateDate = DateTime.TryParseExact(v.DateiRvsNeu, pattern, CultureInfo.InvariantCulture, DateTimeStyles.None, out var datum) ? datum : default(DateTime);
                    rvsUpdate.LastRvsDatenUpdateDate = DateTime.TryParseExact(v.DateiRvsDatenNeu, pattern, CultureInfo.InvariantCulture, DateTimeStyles.None, out datum) ? datum : default(DateTime);
                    // Only the exact text "1" counts as true, so "true", " 1" or an empty field
                    // all give false.
                    rvsUpdate.RvsDbUpdate = ToBool(v.RVSupdate);
                    rvsUpdate.RvsDbDatenUpdate = ToBool(v.RVSDatenupdate);
                    rvsUpdate.IsTestEnvironment = ToBool(v.TestUmgebung);

                    log?.Debug(LogItem.Create("{@RvsUpdate}", rvsUpdate));
                }
            }
            log?.Information(LogItem.Create("{@RvsUpdate}", rvsUpdate));
            return rvsUpdate;
        }

        private static bool ToBool(string b)
        {
            return b == "1";
        }

        /// <summary>
        /// Parses with the current culture's rules; when parsing fails the out value is
        /// DateTime.MinValue, which is returned.
        /// </summary>
        private static DateTime GetDate(string field)
        {
            DateTime d = DateTime.MinValue;
            DateTime.TryParse(field, out d);

            return d;
        }

        /// <summary>
        /// Writes the eight fields in the same order as HeadlineItems. In a test environment both
        /// update flags are written as "0" regardless of their values, so reading the file back
        /// gives false for them while TestUmgebung is "1".
        /// </summary>
        public void SaveAsCsv(string destinationPath)
        {
            var log = ServiceLocator.Current.GetInstance<ILogService>();
            log.Information(LogItem.Create("{@RvsUpdate}", this));

            List<string> parts = new List<string>
            {
                Major.Quote(),
                Minor.Quote(),
                Build.Quote(),
                LastRvsUpdateDate.ToString(pattern, CultureInfo.InvariantCulture).Quote(),
                LastRvsDatenUpdateDate.ToString(pattern, CultureInfo.InvariantCulture).Quote(),
                RvsDbUpdate && !IsTestEnvironment ? "1" : "0",
                RvsDbDatenUpdate && !IsTestEnvironment ? "1" : "0",
                IsTestEnvironment ? "1" : "0"
            };
            string message = string.Join(",", parts);
            var header = string.Join(",", HeadlineItems);

            var fn = destinationPath;

            // A path ending in .csv, compared case-insensitively, is used as the file itself; any
            // other path is treated as a directory, e.g. "out" becomes out plus rvsupdate.csv.
            if (!fn.ToLower().EndsWith(".csv"))
            {
                fn = Path.Combine(destinationPath, ModelCommon.FnRvsUpdateCsv);
            }
            // Header line first, then the single data line, matching what ReadFromCsv expects.
            FileService.WriteAllLines(fn, new string[] { header, message });
        }

        /// <summary>
        /// Column names must match the property names of RvsUpdateMap and the order of the values
        /// in SaveAsCsv, because the reader binds by these header names.
        /// </summary>
        public static readonly List<string> HeadlineItems = new List<string>
        {
            "VersDB",
            "VersDBsub",
            "VersDBsub2",
            "DateiRvsNeu",
            "DateiRvsDatenNeu",
            "RVSupdate",
            "RVSDatenupdate",
            "TestUmgebung"
        };

        /// <summary>
        /// Im Testmodus sind die Downloadmerker nicht gesetzt.
        /// </summary>
        public void ResetRvsUpdate()
        {
            // Only the two update flags are cleared; version, dates and the test marker stay as
            // they are.
            RvsDbDatenUpdate = false;
            RvsDbUpdate = false;
            var log = ServiceLocator.Current.GetInstance<ILogService>();
            log.Information(LogItem.Create("{@RvsUpdate}", this));
        }

        /// <summary>
        /// A logger is fetched only when a service locator provider is set. A null local version
        /// marks both parts as needing an update. Otherwise the database flag is set when the local
        /// version is lower or this LastRvsUpdateDate is newer, e.g. local 1.5.0 against 1.5.1 sets
        /// it. The data flag is set when the local latest extract is older than
        /// LastRvsDatenUpdateDate; a local version without a full extract reports MinValue, so any
        /// real remote data date sets it.
        /// </summary>
        public void SetRvsUpdate(RvsVersion localVersion)
        {
            ILogService log = null;
            if (ServiceLocator.IsLocationProviderSet)
            {
                log = ServiceLocator.Current.GetInstance<ILogService>();
            }
            log?.Debug(LogItem.Create("{@RvsUpdate}", this));
            log?.Debug(LogItem.Create("{@RvsVersion}", localVersion));

            RvsDbUpdate = false;
            if (localVersion == null)
            {
                RvsDbUpdate = true;
                RvsDbDatenUpdate = true;
            }
            else
            {
                if ((localVersion.Version < this.Version) || (this.LastRvsUpdateDate > localVersion.LastRvsUpdateDate))
                {
                    RvsDbUpdate = true;
                }

                RvsDbDatenUpdate = false;
                if (localVersion.GetLastUpdate() < LastRvsDatenUpdateDate)
                {
                    RvsDbDatenUpdate = true;
                }
            }
            log?.Information(LogItem.Create("{@RvsUpdate}", this));
        }

        /// <summary>
        /// Compares version and both dates only; the flags and IsTestEnvironment are ignored, and
        /// null or another type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is RvsUpdate))
                return false;

            RvsUpdate rv = obj as RvsUpdate;
            return (rv.Version == this.Version) && (rv.LastRvsDatenUpdateDate == this.LastRvsDatenUpdateDate)
                && (rv.LastRvsUpdateDate == this.LastRvsUpdateDate);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// Every column is kept as raw text so that parsing and defaults are handled in ReadFromCsv;
    /// property names must equal the header names.
    /// </summary>
    public class RvsUpdateMap
    {
        public string VersDB { get; set; }

        public string VersDBsub { get; set; }

        public string VersDBsub2 { get; set; }

        public string DateiRvsNeu { get; set; }

        public string DateiRvsDatenNeu { get; set; }

        public string RVSupdate { get; set; }

        public string RVSDatenupdate { get; set; }

        public string TestUmgebung { get; set; }
    }
}
