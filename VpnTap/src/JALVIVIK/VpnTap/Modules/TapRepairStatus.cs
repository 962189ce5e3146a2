/*
 * Results of CheckAndRepair: the repair step that failed, or TAP_OK.
 */
namespace JALVIVIK.VpnTap.Modules;

public enum TapRepairStatus
{
    TAP_INSTALL_FAILED,
    TAP_ACTIVATE_FAILED,
    TAP_UPDATE_FAILED,
    TAP_RENAME_FAILED,
    TAP_CHECK_FAILED,
    TAP_OK
};
