namespace SpreadsheetIO.Import;

/// <summary>
/// The field a pasted/imported column can be mapped to. The names are also the
/// localizer keys the import dialog shows. <see cref="Ignored"/> is "no target".
/// </summary>
public enum ImportTarget
{
	Ignored,
	Name,
	Description,
	Group,
	Material,
	Task,
	SfBCode,
	BIMTypeCode,
	BBRCode,
	Units,
	Amount,
	UnitPrice,
	Lifetime,
	Maintenance,
	Restore,
	Gwp_A1_A3,
	Gwp_B2,
	Gwp_B4,
	Gwp_C3,
	Gwp_C4,
	Gwp_D,
}
