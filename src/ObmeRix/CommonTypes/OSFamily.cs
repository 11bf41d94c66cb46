/*
 * Lists the operating system families the code can distinguish.
 */
#pragma warning disable 1591

namespace BelraVex.ObmeRix.CommonTypes
{
    enum OSFamily
    {
        Windows,
        Linux,
        OSX
    }
}
