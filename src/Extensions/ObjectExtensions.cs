/*
 * Turns any object into a string, giving an empty string instead of null for a null reference.
 */
namespace TELVIRIX.CommonLib.Extensions
{
    public static class ObjectExtensions
    {
        public static string ToNotNullString(this object value)
        {
            if (value == null)
            {
                return "";
            }

            return value.ToString();
        }
    }
}
