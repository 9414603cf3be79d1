/*
 * Declares five named codes with fixed integer values zero through four.
 */
namespace GalriDex
{
    public enum PELVIVIO_FACTORY
    {
       SZ_SG = 0,
       SZ_XFY = 1,
       QHD = 2,
       HA = 3,
       INDIA =4
    }
}
