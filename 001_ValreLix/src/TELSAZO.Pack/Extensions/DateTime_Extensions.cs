/*
 * Formats a DateTime as day/month/year and 24-hour time; '/' becomes the culture's date separator.
 */
using System;

namespace TELSAZO.Pack.Extensions
{
    public static class DateTime_Extensions
    {
        public static String ToTimestampString(this DateTime datetime)
        {
            return datetime.ToString("dd/MM/yyyy HH:mm:ss");
        }
    }
}
