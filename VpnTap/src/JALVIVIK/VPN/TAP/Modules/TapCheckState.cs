/*
 * Outcome values for a tap adapter check: unknown, fine, repaired or failed.
 */
namespace JALVIVIK.VPN.TAP.Modules;

public enum TapCheckState
{
    UNKOWN,
    OK,
    REPAIRED,
    ERROR
};
