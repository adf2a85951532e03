using System;

namespace CommonLib.HelperCode
{
    /// <summary>
    /// Details of the machine the suite runs on.
    /// </summary>
    public static class ComputerProfile
    {
        public static string GetComputeName()
        {
            return Environment.MachineName;
        }
    }
}
