/// <summary>
/// Holds constant build metadata taken from the source repository: base and semantic version parts,
/// label, branch, commit and full hash, commit count, tags, and whether the tree had uncommitted
/// changes, given as both a string and a bool.
/// </summary>
class ThisAssembly {
	public class Git {
		public class BaseVersion {
			public const string Major = "17";
			public const string Minor = "4";
			public const string Patch = "0";
		}

		public class SemVer {
			public const string Major = "17";
			public const string Minor = "4";
			public const string Patch = "39";
			public const string Label = "";
			public const string DashLabel = "";
			public const string Source = "File";
		}

		public const string RepositoryUrl = "https://repo.example/device-manager";
		public const string Branch = "c44f311";
		public const string Commit = "c44f311";
		public const string Sha = "c44f311d34899f72272d1a9f9c0b0e9343942c47";
		public const string CommitDate = "2022-09-29T15:37:05-07:00";
		public const string Commits = "39";
		public const string Tag = "";
		public const string BaseTag = "";
		public const string IsDirtyString = "false";
		public const bool IsDirty = false;
	}
}
