using System;

namespace Garretor
{
    public static class Check
    {
        /// <summary>
        /// Throws unless min &lt;= value &lt;= max.
        /// </summary>
        public static void Range(string parameterName, int value, int min, int max)
        {
            if (value < min || value > max)
            {
                throw new ArgumentOutOfRangeException(parameterName, value, $"Must be between {min} and {max}.");
            }
        }
    }
}
