/*
 * Enumerates data set kinds under lowercase member names, so ToString and case-sensitive
 * Enum.Parse use exactly these spellings, e.g. gwpbycode.
 */
namespace LcModel
{
    public enum LcDataSetType
    {
        compareversionnpvandresidual,
        costsbycode,
        costsbygroup,
        costsbyprimary,
        costsbysecondary,
        costtypesperyear,
        criteria,
        gwp,
        gwpbycode,
        gwpsummed,
        maincostgroups,
        maincostgroupswithnpv,
        netpresentvalues,
        npvversionstacked,
        perareaunit,
        prerequisites,
        summednetpresentvalues,
        versionscompare,

    }
}
