using System;

namespace JALVIVIK.VPN.Client
{
    /// <summary>
    /// Sets process environment variables for the lifetime of a using block (child processes
    /// started inside it inherit them) and puts back the previous values on Dispose.
    /// </summary>
    public class CSetEnvironmentVariables : IDisposable
    {
        private readonly string[] names;
        private readonly string[] oldValues;

        public CSetEnvironmentVariables(string[] names, string[] values)
        {
            this.names = names;
            oldValues = new string[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                oldValues[i] = Environment.GetEnvironmentVariable(names[i]);
                Environment.SetEnvironmentVariable(names[i], values[i]);
            }
        }

        public void Dispose()
        {
            for (int i = 0; i < names.Length; i++)
                Environment.SetEnvironmentVariable(names[i], oldValues[i]);
        }
    }
}
