/*
 * Names the four states a check can end in, with UNKOWN as the zero default.
 */
namespace JALVIVIK.TapRepair.Models
{
    public enum TapCheckState
    {
        UNKOWN,
        OK,
        REPAIRED,
        ERROR
    }
}
