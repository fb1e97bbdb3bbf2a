namespace RVSCockpit.Models.RVS15Version
{
    using CsvHelper;
    using Infrastructure.FileServices;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Inhalt unserer RvsUpdateInfo.csv, die eigentlich per csv transportiert und gelesen wird.
    /// </summary>
    public class UpdateInfo
    {
        public string AnforderungsId { get; set; }

        public AnforderungUmfangEnum Umfang { get; set; }

        public string DatumAb { get; set; }

        public string AngefordertVon { get; set; }

        /// <summary>
        /// 'R' beginnende Bezeichnung ist aus historischen Gründen so definiert worden.
        /// </summary>
        public int ReychsNr { get; set; }

        public int AnzahlTabellen { get; set; }

        public string JsonSchemaVersion { get; set; }

        public string CreatedTimestamp { get; set; }

        public static UpdateInfo ReadFromFile(string filename)
        {
            if (!FileService.Exists(filename))
            {
                return new UpdateInfo();
            }
            using (TextReader reader = System.IO.File.OpenText(filename))
            {
                using (CsvReader csvR = new CsvReader(reader, CultureInfo.InvariantCulture, false))
                {
                    return csvR.GetRecords<UpdateInfo>().ToList().FirstOrDefault();
                }
            }
        }
    }
}

namespace RVSCockpit.Models.RVS15Version
{
    /// <summary>Scope of an update request in UpdateInfo.csv: the whole database or a part of it.</summary>
    public enum AnforderungUmfangEnum
    {
        Teil,
        Gesamt
    }
}
