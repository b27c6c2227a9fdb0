/*
 * Holds FirstCellNum and LastCellNum, which only this assembly's code can set.
 */
namespace LccByg3.Utils;

	public class LcSheetRow {
	    public int LastCellNum { get; internal set; }

	    public int FirstCellNum { get; internal set; }
	}
