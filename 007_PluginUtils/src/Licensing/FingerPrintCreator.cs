/*
 * Returns the machine fingerprint, or the given email when the fingerprint has no more than
 * FingerPrint.amountBaseCharacters characters.
 */
namespace PluginUtils.Licensing
{
    public static class FingerPrintCreator
    {
        public static string Create(string email)
        {
            string fingerPrint = FingerPrint.Value();

            if (fingerPrint.Length <= FingerPrint.amountBaseCharacters)
                return email;

            return fingerPrint;
        }
    }
}
