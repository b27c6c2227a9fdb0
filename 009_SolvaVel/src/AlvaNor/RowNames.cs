/*
 * Declares an empty public class, RowNames, with no fields or methods.
 */
using LcInterfaces;
using LcModel;

namespace AlvaNor
{
    public class RowNames
    {
    }
}
