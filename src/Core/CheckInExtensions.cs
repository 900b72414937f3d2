/*
 * Compares check-ins by visit time in reverse, so sorting puts the latest visit first.
 */
using System;

namespace zalraRen.Core
{
    public class CheckInExtensions
    {
        public static int CompareCheckIns(ICheckIn x, ICheckIn y)
        {
            return DateTime.Compare(y.Visited, x.Visited);
        }
    }
}
