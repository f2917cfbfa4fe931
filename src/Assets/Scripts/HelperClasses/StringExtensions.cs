/*
 * Extension shorthand for string.Format, called on the format string itself.
 */
namespace Assets.Scripts.HelperClasses
{
    public static class StringExtensions
    {
        public static string Fmt(this string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }
}
