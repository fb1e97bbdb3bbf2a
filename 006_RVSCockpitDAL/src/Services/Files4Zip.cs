/*
 * Pairs a file name with an IsOptional flag; Create wraps each given name with IsOptional false,
 * e.g. Create("a", "b") yields two such entries.
 */
using System.Collections.Generic;

namespace RVSCockpit.DAL.Services
{
    public class Files4Zip
    {
        public Files4Zip(string filename, bool isOptional = false)
        {
            Filename = filename;
            IsOptional = isOptional;
        }

        public string Filename { get; set; }
        public bool IsOptional { get; set; }

        public static List<Files4Zip> Create(params string[] files)
        {
            var arg = new List<Files4Zip>();
            foreach (var file in files)
                arg.Add(new Files4Zip(file));

            return arg;
        }
    }
}
