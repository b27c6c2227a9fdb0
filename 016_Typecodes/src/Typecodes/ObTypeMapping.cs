/*
 * One row of a mapping table read from CSV, pairing a source code, level and Danish and English
 * names with target ones.
 */
namespace Typecodes;

public class ObTypeMapping
{
    public int FromLevel { get; set; }
    public string FromCode { get; set; }
    public string FromName_da { get; set; }
    public string FromName_en { get; set; }
    public string FromProperty_PropertyName { get; set; }
    public string ToLevel { get; set; }
    public string ToCode { get; set; }
    public string ToName_da { get; set; }
    public string ToName_en { get; set; }
    public string ToProperty_PropertyName { get; set; }
}
