// Stand-in for the NBidi library: hands the reordering on to ICU's BiDi through icu.net.
namespace NBidi {
	public static class NBidi {
		// The text in the order it is shown, left to right, for a paragraph whose direction its text sets.
		public static string LogicalToVisual(string logical) {
			using (var bidi = new Icu.BiDi()) {
				bidi.SetPara(logical, Icu.BiDi.DEFAULT_LTR, null);
				return bidi.GetReordered(Icu.BiDi.CallReorderingOptions.DEFAULT);
			}
		}
	}
}
