/// <summary>
/// Exposes build metadata from source control as compile-time constants: branch, commit
/// identifiers, tag, a dirty flag and version parts as strings. SemVer's patch is one above
/// BaseVersion's, and Commits and the middle part of Tag both record one commit past BaseTag.
/// Because they are const, readers get these values compiled into their own code.
/// </summary>
internal class ThisAssembly
{
    public class Git
    {
        public const bool IsDirty = false;
        public const string IsDirtyString = "false";

        public const string RepositoryUrl = "ssh://git.example:50522/vendor/rvs-cockpit.git";

        public const string Branch="master";
        public const string Commit="b1879f6";
        public const string Sha="b1879f64cf792fb1fc49cc4a981187d19cf214db";
        public const string CommitDate = "2022-09-28T11:36:46+02:00";
        public const string Commits="1";
        public const string Tag="3.1.6-1-gb1879f6";
        public const string BaseTag="3.1.6";

        public class BaseVersion
        {
            public const string Major = "3";
            public const string Minor = "1";
            public const string Patch = "6";
        }

        public class SemVer
        {
            public const string Major = "3";
            public const string Minor = "1";
            public const string Patch = "7";
            public const string Label = "";
            public const string DashLabel = "";
            public const string Source="Tag";
        }
    }
}
