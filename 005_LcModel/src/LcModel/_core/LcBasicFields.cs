/*
 * A mutable record that carries one row of descriptive text, cost figures, per-stage GWP values
 * and per-stage unit labels. Every property is a plain get/set pass-through to its private field,
 * with no validation or derived values. The only logic is the constructor, which presets Type.
 * Equality, copying and printing come from the record features the compiler generates.
 */
namespace LcModel;

/// <summary>
/// As a record, two instances compare equal only when every backing field matches, and string
/// comparisons are case-sensitive. A `with` expression copies all fields through the generated copy
/// constructor.
/// </summary>
public record LcBasicFields
{
    /// <summary>
    /// String fields start as null, not empty, unless a caller assigns them. Consumers must handle
    /// null for every text property.
    /// </summary>
    string _id;

    public string Id
    {
        get => _id;
        set => _id = value;
    }

    string _group;

    public string Group
    {
        get => _group;
        set => _group = value;
    }

    string _description;

    public string Description
    {
        get => _description;
        set => _description = value;
    }

    string _code;

    public string Code
    {
        get => _code;
        set => _code = value;
    }

    string _sfbCode;

    public string SfBCode
    {
        get => _sfbCode;
        set => _sfbCode = value;
    }

    string _bimTypeCode;

    public string BIMTypeCode
    {
        get => _bimTypeCode;
        set => _bimTypeCode = value;
    }

    string _bbrCode;

    public string BBRCode
    {
        get => _bbrCode;
        set => _bbrCode = value;
    }

    string _variant;

    public string Variant
    {
        get => _variant;
        set => _variant = value;
    }

    string _name;

    public string Name
    {
        get => _name;
        set => _name = value;
    }

    string _label;

    public string Label
    {
        get => _label;
        set => _label = value;
    }

    /// <summary>
    /// This is the one field given a non-null default. The constructor sets it, and any later
    /// assignment, including one in an object initializer, replaces that default.
    /// </summary>
    string _type;

    public string Type
    {
        get => _type;
        set => _type = value;
    }

    string _material;

    public string Material
    {
        get => _material;
        set => _material = value;
    }

    string _task;

    public string Task
    {
        get => _task;
        set => _task = value;
    }

    string _units;

    public string Units
    {
        get => _units;
        set => _units = value;
    }

    /// <summary>
    /// The numeric fields are nullable, so null stands for "not given" and stays distinct from 0.
    /// Lifted arithmetic on a null value yields null. For example, null × 5 gives null, not 0.
    /// </summary>
    decimal? _amount;

    public decimal? Amount
    {
        get => _amount;
        set => _amount = value;
    }

    decimal? _unitPrice;

    public decimal? UnitPrice
    {
        get => _unitPrice;
        set => _unitPrice = value;
    }

    decimal? _salary;

    public decimal? Salary
    {
        get => _salary;
        set => _salary = value;
    }

    decimal? _rental;

    public decimal? Rental
    {
        get => _rental;
        set => _rental = value;
    }

    decimal? _lifeTime;

    public decimal? Lifetime
    {
        get => _lifeTime;
        set => _lifeTime = value;
    }

    decimal? _maintenance;

    public decimal? Maintenance
    {
        get => _maintenance;
        set => _maintenance = value;
    }

    /// <summary>
    /// This field is an int? while the other numeric fields are decimal?, so fractional values
    /// cannot be stored here.
    /// </summary>
    int? _maintenanceInterval;

    public int? MaintenanceInterval
    {
        get => _maintenanceInterval;
        set => _maintenanceInterval = value;
    }

    decimal? _restore;

    public decimal? Restore
    {
        get => _restore;
        set => _restore = value;
    }

    /// <summary>
    /// This combined value is stored on its own. Nothing ties it to Gwp_A1, Gwp_A2 and Gwp_A3, so
    /// setting those three leaves this field unchanged, and the reverse also holds.
    /// </summary>
    decimal? _gwpA1A3;

    public decimal? Gwp_A1_A3
    {
        get => _gwpA1A3;
        set => _gwpA1A3 = value;
    }

    decimal? _gwpB4C4;

    public decimal? Gwp_B4_C4
    {
        get => _gwpB4C4;
        set => _gwpB4C4 = value;
    }


    /// <summary>
    /// The per-stage values are independent, nullable and unvalidated. Negative numbers are
    /// accepted as they are.
    /// </summary>
    decimal? _gwpA1;

    public decimal? Gwp_A1
    {
        get => _gwpA1;
        set => _gwpA1 = value;
    }

    decimal? _gwpA2;

    public decimal? Gwp_A2
    {
        get => _gwpA2;
        set => _gwpA2 = value;
    }

    decimal? _gwpA3;

    public decimal? Gwp_A3
    {
        get => _gwpA3;
        set => _gwpA3 = value;
    }

    decimal? _gwpA4;

    public decimal? Gwp_A4
    {
        get => _gwpA4;
        set => _gwpA4 = value;
    }

    decimal? _gwpA5;

    public decimal? Gwp_A5
    {
        get => _gwpA5;
        set => _gwpA5 = value;
    }


    decimal? _gwpB1;

    public decimal? Gwp_B1
    {
        get => _gwpB1;
        set => _gwpB1 = value;
    }

    decimal? _gwpB2;

    public decimal? Gwp_B2
    {
        get => _gwpB2;
        set => _gwpB2 = value;
    }

    decimal? _gwpB3;

    public decimal? Gwp_B3
    {
        get => _gwpB3;
        set => _gwpB3 = value;
    }

    decimal? _gwpB4;

    public decimal? Gwp_B4
    {
        get => _gwpB4;
        set => _gwpB4 = value;
    }

    decimal? _gwpB5;

    public decimal? Gwp_B5
    {
        get => _gwpB5;
        set => _gwpB5 = value;
    }

    decimal? _gwpB6;

    public decimal? Gwp_B6
    {
        get => _gwpB6;
        set => _gwpB6 = value;
    }

    decimal? _gwpB7;

    public decimal? Gwp_B7
    {
        get => _gwpB7;
        set => _gwpB7 = value;
    }

    decimal? _gwpC1;

    public decimal? Gwp_C1
    {
        get => _gwpC1;
        set => _gwpC1 = value;
    }

    decimal? _gwpC2;

    public decimal? Gwp_C2
    {
        get => _gwpC2;
        set => _gwpC2 = value;
    }

    decimal? _gwpC3;

    public decimal? Gwp_C3
    {
        get => _gwpC3;
        set => _gwpC3 = value;
    }

    decimal? _gwpC4;

    public decimal? Gwp_C4
    {
        get => _gwpC4;
        set => _gwpC4 = value;
    }

    decimal? _gwpD;

    public decimal? Gwp_D
    {
        get => _gwpD;
        set => _gwpD = value;
    }


    /// <summary>
    /// Unit labels exist only for stages B2 to B6 and C1 to C4. They are declared in the order B2,
    /// B5, B6, B3, B4, so the generated ToString lists them in that order.
    /// </summary>
    string _b2units;

    public string B2_Units
    {
        get => _b2units;
        set => _b2units = value;
    }

    string _b5units;

    public string B5_Units
    {
        get => _b5units;
        set => _b5units = value;
    }

    string _b6units;

    public string B6_Units
    {
        get => _b6units;
        set => _b6units = value;
    }

    string _b3units;

    public string B3_Units
    {
        get => _b3units;
        set => _b3units = value;
    }

    string _b4units;

    public string B4_Units
    {
        get => _b4units;
        set => _b4units = value;
    }

    string _c1units;

    public string C1_Units
    {
        get => _c1units;
        set => _c1units = value;
    }

    string _c2units;

    public string C2_Units
    {
        get => _c2units;
        set => _c2units = value;
    }

    string _c3units;

    public string C3_Units
    {
        get => _c3units;
        set => _c3units = value;
    }

    string _c4units;

    public string C4_Units
    {
        get => _c4units;
        set => _c4units = value;
    }

    /// <summary>
    /// A `with` expression does not run this constructor, because it uses the copy constructor
    /// instead. A copy therefore keeps the source's Type, even when that value is null, rather than
    /// getting the default back.
    /// </summary>
    public LcBasicFields()
    {
        _type = "acquiremaintainrestore";
    }
}
