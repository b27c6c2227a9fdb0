/*
 * Carries one detail row of cost data: classification codes, quantity and price, timing, and two
 * totals. Every value is nullable and get-only, so it can be set only through the full
 * constructor. The parameterless constructor leaves everything null. Nothing here is calculated,
 * unlike the totals in LccPostings.
 */
namespace LcModel;

public record LccRowPostings
{    
    public string? Name { get; }

    public string? Post { get; }
    
    public string? Description { get; }
    public string? SfB { get; }
    public string? BIMTypeCode { get; }
    public string? Forvaltningsklassifikation { get; }
    public string? BOSSINFF { get; }

    /// <summary>
    /// A null amount means the value was not supplied, which is different from zero.
    /// </summary>
    public decimal? Amount { get; }
    public string? Units { get; }
    public decimal? UnitPrice { get; }
    public decimal? Percent { get; }
    public decimal? OccurenceCost { get; }
    public decimal? Lifetime { get; }
    /// <summary>
    /// Interval is an integer, unlike the other numeric fields, which are decimal.
    /// </summary>
    public int? Interval { get; }

    public decimal? Frequency { get; }
    public decimal? NetPresentValue { get; }
    public decimal? AnnuityValue { get; }
    /// <summary>
    /// An instance built here has every property null and cannot be filled in later.
    /// </summary>
    public LccRowPostings() { }

    public LccRowPostings(string? Name, 
                          string? Post, 
                          string? Description,
                          string? SfB,
                          string? BIMTypeCode,
                          string? forvaltningsklassifikation,
                          string? BOSSINFF, 
                          decimal?  Amount,
                          string? Units,
                          decimal?  UnitPrice,
                          decimal?  Percent,
                          decimal?  OccurenceCost,
                          decimal?  Lifetime,
                          int? Interval,
                          decimal?  Frequency,
                          decimal?  NetPresentValue,
                          decimal?  AnnuityValue) 
    {
        // Each parameter has the same name as its property, so this. is needed. Without it the
        // parameter would be assigned to itself.
        this.Name = Name;
        this.Post = Post;
        this.Description = Description;
        this.SfB = SfB;
        this.BIMTypeCode = BIMTypeCode;
        // This parameter is lower case, so here the name on its own refers to the property.
        Forvaltningsklassifikation = forvaltningsklassifikation;
        this.BOSSINFF = BOSSINFF;
        this.Amount = Amount;
        this.Units = Units;
        this.UnitPrice = UnitPrice;
        this.Percent = Percent;
        this.OccurenceCost = OccurenceCost;
        this.Lifetime = Lifetime;
        this.Interval = Interval;
        this.Frequency = Frequency;
        // Both totals are stored exactly as given, with no check against the other fields.
        this.NetPresentValue = NetPresentValue;
        this.AnnuityValue = AnnuityValue;
    }
}
