/*
 * Storage location choices, numbered 0 and 1, then 99 for Custom.
 */
namespace TELVIRIX.CommonLib
{
    public enum TELVIRIXStorageLocation
    {
        ProgramData,
        AppData,
        Custom = 99
    }
}
