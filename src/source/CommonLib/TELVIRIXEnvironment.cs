/*
 * Lists the three target environments a MethodInvokeModel can name.
 */
namespace TELVIRIX.CommonLib
{
    public enum TELVIRIXEnvironment
    {
        Prod,
        Beta,
        Dev
    }
}
