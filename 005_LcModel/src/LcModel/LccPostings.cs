/*
 * Holds one set of life-cycle cost figures by category and writes each one as an XML attribute.
 * The full constructor stores the category amounts and then derives two totals from them: a net
 * present value and an annuity value. The parameterless constructor leaves every figure at zero,
 * and that includes the two totals.
 */
using System.Xml.Serialization;

namespace LcModel;

public record LccPostings
{
    /// <summary>
    /// XmlIgnore keeps this index out of the serialized XML, so it is zero after reading unless a
    /// caller sets it.
    /// </summary>
    [XmlIgnore]
    public int AlternationIndex { get; init; }

    [XmlAttribute("name")]
    public string? Name { get; init; }

    [XmlAttribute("code")]
    public string? Code { get; init; }

    [XmlAttribute("acquire")]
    public decimal Acquire { get; init; }

    [XmlAttribute("nonrecurringcost")]
    public decimal NonRecurringCost { get; init; }

    [XmlAttribute("maintain")]
    public decimal Maintain { get; init; }

    [XmlAttribute("restore")]
    public decimal Restore { get; init; }

    [XmlAttribute("manage")]
    public decimal Manage { get; init; }

    [XmlAttribute("endoflife")]
    public decimal EndOfLife { get; init; }

    [XmlAttribute("supply")]
    public decimal Supply { get; init; }

    [XmlAttribute("cleaning")]
    public decimal Cleaning { get; init; }

    [XmlAttribute("income")]
    public decimal Income { get; init; }

    [XmlAttribute("nonrecurringincome")]
    public decimal NonRecurringIncome { get; init; }

    [XmlAttribute("gwpprice")]
    public decimal GwpPrice { get; init; }

    [XmlAttribute("residual")]
    public decimal Residual { get; init; }

    [XmlAttribute("netpresentvalue")]
    public decimal NetPresentValue { get; init; }

    [XmlAttribute("annuityvalue")]
    public decimal AnnuityValue { get; init; }

    /// <summary>
    /// The XML serializer needs a public parameterless constructor. Objects built this way keep
    /// whatever totals are read or initialized, with no recomputation.
    /// </summary>
    public LccPostings() { }

    /// <summary>
    /// The annuityFactor argument is used only to derive AnnuityValue and is not stored.
    /// </summary>
    public LccPostings(decimal acquire, 
                       decimal cleaning, 
                       decimal income, 
                       decimal maintain,
                       decimal manage,
                       decimal nonrecurringCost,
                       decimal nonRecurringIncome,
                       decimal restore,
                       decimal endoflife,
                       decimal supply,
                       decimal residual,
                       decimal annuityFactor,
                       decimal gwpprice)
    {
        Acquire = acquire;
        Cleaning = cleaning;
        Income = income;
        Maintain = maintain;
        Manage = manage;
        NonRecurringCost = nonrecurringCost;
        NonRecurringIncome = nonRecurringIncome;
        Restore = restore;
        EndOfLife = endoflife;
        Supply = supply;
        Residual = residual;
        // Every amount is added with the same sign, income and residual included, so any sign
        // difference between costs and income must already be in the values passed. Example:
        // acquire 100, maintain 50, gwpprice 10 and all others 0 give 160.
        NetPresentValue = acquire + cleaning + income + maintain + manage + nonrecurringCost + nonRecurringIncome + restore + endoflife + supply + residual + gwpprice;
        // This reads the total computed just above, so the two lines must stay in this order. With
        // 160 and a factor of 0.05 the result is 8.
        AnnuityValue = NetPresentValue * annuityFactor;
        GwpPrice = gwpprice;
    }
}
