using System;

namespace JALVIVIK.VPN.Client.UserInterface.ViewHelpers
{
    public class TrafficCalculator
    {
        #region process      

        private readonly double _byteValue = 1024;
        private readonly double _twoSeconds = 2;
        private readonly int _amtDigits = 2;
        /// <summary>
        /// Converts the number of bytes into an easier to read
        /// format (KB/s for example)
        /// </summary>
        /// <param name="bytes">Number of bytes</param>
        /// <returns>Value in KB/s</returns>
        public double CalcSpeed(double bytes)
        {
            return Math.Round((bytes / _byteValue) / (_twoSeconds), _amtDigits);
        }
        #endregion
    }
}
