namespace RVSCockpit.Models.RVS15Version
{
    /// <summary>
    /// Die Klasse beinhaltet die Informationen, die für ein Update der RVS-Datenbank erforderlich sind.
    /// 
    /// Der Aufruf ist CheckDatabaseUpdate.
    /// </summary>
    public class DbUpdateInfo
    {
        public DbUpdateInfo()
        {
            RequiredAction = DbUpdateActionEnum.Error;
            InstalledVersion = new RvsVersion();
            RemoteVersion = new RvsUpdate();
            DownloadStrategy = DbDownloadStrategyEnum.NoInternetConnection;
        }


        public enum DbDownloadStrategyEnum
        {
            NoDownloadAvailable = 0,
            NewDownloadRequired = 1,
            UseExistingDownload = 2,
            NoInternetConnection = 3,
            PartDownloadAvailable = 4,
            NoRVS_ini = 5,
            NotForND = NoDownloadAvailable, Kein_DB_Update = NoDownloadAvailable,
            CompleteOnly = NewDownloadRequired, Download = NewDownloadRequired,
            PatchOnly = UseExistingDownload, Installation = UseExistingDownload, DeltatauschMitAuszug = UseExistingDownload,
            NoDownload = NoInternetConnection,
            DownloadIncomplete = PartDownloadAvailable, Download_ist_unterbrochen = PartDownloadAvailable
        }

        public enum DbUpdateActionEnum
        {
            Error = -1,
            NoActionRequired = 0,
            /// <summary>
            /// Eine neue Installation der Applikation die Daten der RVS sind nicht vorhanden.
            /// </summary>
            New_Installation = 1,
            /// <summary>
            /// Es ist eine Mindestversion der Daten der RVS notwendig, der Gesamtauszug fehlt oder ist nicht aktuell, Download in MyDownloads.
            /// </summary>
            Gesamtauszug_missing = 2,
            /// <summary>
            /// Die akuellen RVS-Daten fehlen, aber der Gesamtauszug ist vorhanden, Anwender muss diese herunterladen.
            /// </summary>
            RvsDatenMissing = 3,
            /// <summary>
            /// Es ist eine Mindestversion des RVS5-Passwort AddOn notwendig! Download aus den DB-Anpassungen der RVS. Anwender muss die installieren.
            /// </summary>
            Rvs15Missing = 4,
            /// <summary>
            /// Aufforderung an Benutzer, das Programm RVS-Passwort zu starten, um die notwendigen Updateinformationen zu erzeugen.
            /// </summary>
            RunRvs15First = 7,
            /// <summary>
            /// Rückgabewert, wenn die Downloads neu gecheckt werden müssen. Equivalent zu InstalledVersion XOR Downloadstrategy == 'NoDownload'
            /// </summary>
            CheckUpdateStrategy = 8,
            CantUpdate = 5, Installationdeaktiviert = CantUpdate,
            GrosserUpdate = 9, MAJOR_UPDATE_3 = GrosserUpdate,
            RegistryDeaktual = 10, ModulesDeaktual = 11, NoSchuss_ini = 12, NoRVS_ini = 13, RegistryOrSchuss_Incorrect = 14,
            Blockade = 15, ImportBlock = Blockade,
            Fehler = Error, Fehlerhaft = Error,
            NoUpdateNeeded = NoActionRequired,
            CompleteUpdate = Gesamtauszug_missing, Aktualisieren = Gesamtauszug_missing, MAJOR_UPDATE_1 = Gesamtauszug_missing,
            DownloadFull = RvsDatenMissing, Neuinstallation = RvsDatenMissing, INITIALISE = RvsDatenMissing,
            Installieren = Rvs15Missing, MAJOR_UPDATE_2 = Rvs15Missing,
            DontCheckForUpdate = RunRvs15First, Inaktiv = RunRvs15First,
            CheckForUpdate = CheckUpdateStrategy, Update = CheckUpdateStrategy, KleinereUpdates = CheckUpdateStrategy, MINOR_UPDATE = CheckUpdateStrategy,
        }

        /// <summary>
        /// Die zuletzt installierte Datenbankversion. Kann für den Autoupdate nicht verwendet werden, die Applikation wäre sonst fest an eine aktuelle Datenbankversion gebunden, die ihr erst nach ihrer Freigabe bekannt ist.
        /// </summary>
        public RvsVersion InstalledVersion { get; set; }

        /// <summary>
        /// Aktueller Datenbankversion auf der RVSonline-Seite (Inhalt der rvsupdate.csv beim Speichern zu Kompatibilitätswecken).
        /// </summary>
        public RvsUpdate RemoteVersion { get; set; }

        /// <summary>
        /// Ermittelte Updateaktion, die bezüglich der lokal installierten Datenbankversion und der aktuellen Datenbankversion auf der RVSonline-Seite erforderlich ist.
        /// </summary>
        public DbUpdateActionEnum RequiredAction { get; set; }

        /// <summary>
        /// Ermittelte Download-Strategy (in der Bundesversion ist mit einem direkten Download des Anwenderpakets zu arbeiten.
        /// </summary>
        public DbDownloadStrategyEnum DownloadStrategy { get; set; }

        public string DownloadUrl { get; set; }

        /// <summary>
        /// Dateiname des erfolgreichen Downloads des Gesamtauszuges wird hier gespeichert.
        /// </summary>
        public string FnZipDownloaded { get; set; }

        public string Message { get; set; }
    }
}
