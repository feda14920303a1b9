using Csbehere.Properties;
namespace Csbehere.Modules {
	/// <summary>
	/// containerName, iconResurceKey
	/// </summary>
	public static class TreePositions {
		/// <summary>
		/// Each tuple is (label, icon resource key). An array is the path from the top menu node
		/// down, and a null key means no icon.
		/// </summary>
		private static readonly (string, string) _Provoz = (Labels.Provoz, "_182_powerDrawingImage");
		/// <summary>
		/// Provoz
		/// </summary>
		public static readonly (string, string)[] Provoz = { _Provoz };
		/// <summary>
		/// "Addiny" is a literal rather than a Labels resource, so it is not localised.
		/// </summary>
		private static readonly (string, string) _Addiny = ("Addiny", "_184_power_cordDrawingImage");
		/// <summary>
		/// Provoz/Addiny
		/// </summary>
		public static readonly (string, string)[] Addiny = { _Addiny };
		/// <summary>
		/// BazovaaDat
		///	Lide, Prostredi, Cas, Ostatni
		/// </summary>
		public static class BazovaData {
			/// <summary>
			/// All four paths share this first tuple, so they have one top node with its icon and
			/// differ only in the second level.
			/// </summary>
			private static readonly (string, string) _BazovaData = (Labels.BazovaData, "_101_databaseDrawingImage");
			/// <summary> BazovaData/Lide </summary>
			public static readonly (string, string)[] Lide = { _BazovaData, (Labels.Lide, null) };
			/// <summary> BazovaData/Prostredi </summary>
			public static readonly (string, string)[] Prostredi = { _BazovaData, (Labels.Prostredi, null) };
			/// <summary> BazovaData/Cas </summary>
			public static readonly (string, string)[] Cas = { _BazovaData, (Labels.Cas, null) };
			/// <summary> BazovaData/Ostatni </summary>
			public static readonly (string, string)[] Ostatni = { _BazovaData, (Labels.USER_GROUP_Other, null) };
		}
		public static class Vyhodnoceni {
			/// <summary>
			/// Same layout as BazovaData. The Vykazy label is a literal string, not taken from
			/// Labels.
			/// </summary>
			private static readonly (string, string) _Vyhodnoceni = (Labels.Vyhodnoceni, "_157_stats_barsDrawingImage");
			/// <summary> Vyhodnoceni\Prehledy </summary>
			public static readonly (string, string)[] Prehledy = { _Vyhodnoceni, (Labels.Prehledy, null) };
			/// <summary> Vyhodnoceni\Vykazy </summary>
			public static readonly (string, string)[] Vykazy = { _Vyhodnoceni, ("Výkazy", null) };
		}
	}
}
