/*
 * Contract for requesting a recalculation and being notified when one completes.
 */
using System;

namespace LcModel
{
    public interface IRecalcScheduler
    {
        void Request();
        event Action CalculationCompleted;
    }
}
