/*
 * Converts any object to text without letting exceptions escape; failures are logged and return an
 * empty string.
 */
using System;
using CyleRia.Helpers;

namespace CyleRia.Extensions
{
    public static class StringExtention
    {
        public static string ToStringSafe(this object value)
        {
            try
            {
                // As an extension method this runs even for null, where ToString throws and is
                // caught, so null gives "".
                return value.ToString();
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);

                return "";
            }
        }
    }
}
