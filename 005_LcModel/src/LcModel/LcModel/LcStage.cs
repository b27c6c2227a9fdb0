/*
 * Module subclass whose CostType reads "stage"; everything else comes from LcModule.
 */
namespace LcModel
{
    public class LcStage : LcModule
    {
        public LcStage()
        {
        }

        public override string CostType { get => "stage"; }

    }
}
