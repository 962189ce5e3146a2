/*
 * Adapter states that GetTapStatus reports and CheckAndRepair turns into repair steps.
 */
namespace JALVIVIK.VpnTap.Modules;

public enum TapStatus
{
    NO_TAP_FOUND,
    TAP_VERSION_INVALID,
    TAP_NAME_NOT_FOUND,
    TAP_FOUND_BUT_INACTIVE,
    TAP_OK,
    UNKOWN,
    TAP_HAS_BEEN_REMOVED
};
