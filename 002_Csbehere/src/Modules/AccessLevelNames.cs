using Csbehere.Properties;


namespace Csbehere.Modules {
	/// <summary>
	/// Display labels of the access levels. Simple has only one entry.
	/// </summary>
	public static class AccessLevelNames {
		/// <summary>
		/// "true", "false"
		/// </summary>
		public static readonly string[] Simple = new[] { Labels.PristupPovolen };
		/// <summary>
		/// "full control", "read only"
		/// </summary>
		public static readonly string[] FullAndReadOnly = new[] { Labels.PlnyPrisstup, Labels.JenProhlizeni };
	}
}
