/*
 * Finds, checks and repairs the tap network adapter this product owns, using TapInspector to list
 * adapters and TapFactory to install, enable, rename, update and remove them. Ownership is a guid
 * stored through TapSettings; when no guid is stored, an adapter named with one of the product's
 * names counts as owned, and an adapter whose name contains an excluded product name is never
 * owned. CheckAndRepair first adopts a named adapter for settings without a guid, then loops:
 * refresh the list, classify it with GetTapStatus, apply one repair action. The loop ends on
 * TAP_OK, a failed action, a pass that changed nothing, or the iteration limit. Each public method
 * refreshes the shared inspector's adapter list before deciding, and when enumeration used the
 * .NET fallback, repair and bulk removal do nothing.
 */
using Serilog;
using JALVIVIK.VPN.TAP.Modules;
using System;
using System.Collections.Generic;
using System.Linq;
using JALVIVIK.VpnTap.Modules;

namespace VpnTap;

public class TapManager
{
    /// <summary>
    /// Upper bound on passes in CheckAndRepair; each pass performs at most one action, so a chain
    /// such as install, update, rename, enable needs four passes plus one to confirm TAP_OK.
    /// </summary>
    const int MAX_REPAIR_ITERATIONS = 8;

    ILogger log = Serilog.Log.ForContext(typeof(TapInspector));
    TapInspector inspector = new TapInspector();
    TapFactory factory = new TapFactory();
    /// <summary>
    /// Evaluated once when the manager is constructed, so a registry change made afterwards is not
    /// seen by this instance.
    /// </summary>
    string minTapVersion = TapSettings.RequiredTapVersion;
    /// <summary>
    /// Matched as substrings against the lowercased connection name; an adapter matching any entry
    /// is never treated as owned, claimed or removed.
    /// </summary>
    string[] excludedTapNames = { "ecatcher", "talk2m-ecatcher", "azure", "mbdialup", "ovpn", "easyaccessvpn" };

    /// <summary>
    /// Only refreshes and classifies; no adapter or setting is changed.
    /// </summary>
    public TapStatus Check()
    {
        inspector.UpdateAdapter();
        return GetTapStatus(inspector);
    }

    public void CleanUp()
    {
        inspector.UpdateAdapter();
        // The own adapter is removed in any state, also when it is disabled, outdated or misnamed.
        TapAdapter tapAdapter = GetOwnAdapter(inspector);
        if (tapAdapter != null)
        {
            factory.Remove(tapAdapter);
            // Only the guid is emptied and the stored name stays, so later ownership falls back to
            // matching by name.
            TapSettings.ClearCurrentTapAdapterGuid();
        }
    }

    /// <summary>
    /// Removes all tap adapters belonging to this product - not the ones of other
    /// software.
    /// </summary>
    public void CleanUpAll()
    {
        inspector.UpdateAdapter();
        // Returning here also skips clearing the stored guid, so ownership survives for a later
        // run.
        if (inspector.UsedFallbackEnumeration)
        {
            log.Error("Adapter enumeration fell back to .net - ownership can't be established, removing nothing");
            return;
        }
        foreach (TapAdapter a in inspector.Adapter)
        {
            if (IsExcluded(a))
            {
                continue;
            }

            // Either test is enough here, so an adapter still carrying one of this product's names
            // is removed even when the stored guid points at a different adapter.
            if (IsOwnAdapter(a) || HasOwnName(a))
            {
                log.Information("Removing own adapter {0} ({1})", a.NetConnectionID, a.Guid);
                factory.Remove(a);
            }
            else
            {
                log.Information("Leaving adapter {0} alone, it does not belong to this product", a.NetConnectionID);
            }
        }
        // Runs even when nothing was removed, leaving only the stored name.
        TapSettings.ClearCurrentTapAdapterGuid();
    }

    bool IsExcluded(TapAdapter tapAdapter)
    {
        // Lowercasing only the adapter name works because every entry in excludedTapNames is
        // already lowercase; an adapter with a null name is never excluded.
        return tapAdapter.NetConnectionID is not null
            && excludedTapNames.Any(e => tapAdapter.NetConnectionID.ToLower().Contains(e));
    }

    /// <summary>
    /// True if this client created/owns the adapter - recorded by guid, not by the
    /// current name, so that a sibling renaming our adapter inside the shared network
    /// folder does not make us lose sight of it.
    /// </summary>
    bool IsOwnAdapter(TapAdapter tapAdapter)
    {
        // Checked before the guid, so even a stored guid that points at an excluded adapter does
        // not make it owned.
        if (IsExcluded(tapAdapter))
        {
            return false;
        }
        string ownGuid = TapSettings.CurrentTapAdapterGuid;
        // Once a guid is stored it decides alone and names no longer count: stored guid {A},
        // adapter {B} named "u-link VPN Network" gives false.
        if (!string.IsNullOrWhiteSpace(ownGuid))
        {
            return string.Equals(ownGuid, tapAdapter.Guid, StringComparison.OrdinalIgnoreCase);
        }
        return HasOwnName(tapAdapter);
    }

    bool HasOwnName(TapAdapter tapAdapter)
    {
        if (IsExcluded(tapAdapter))
        {
            return false;
        }
        // Case-insensitive; a null connection name matches nothing, since OwnNames only yields
        // non-blank names.
        return OwnNames().Any(name => string.Equals(name, tapAdapter.NetConnectionID, StringComparison.OrdinalIgnoreCase));
    }

    IEnumerable<string> OwnNames()
    {
        // CurrentTapName falls back to TapName when no name is stored, so the base name can appear
        // twice, which Any ignores; the " #2" and " #3" forms are the alternatives the rename step
        // in CheckAndRepair may assign.
        return new[]
        {
            TapSettings.CurrentTapName,
            TapSettings.TapName,
            TapSettings.TapName + " #2",
            TapSettings.TapName + " #3"
        }.Where(name => !string.IsNullOrWhiteSpace(name));
    }

    void ClaimAdapter(TapAdapter tapAdapter)
    {
        // A blank guid is refused, since writing it would record no ownership.
        if (string.IsNullOrWhiteSpace(tapAdapter.Guid))
        {
            log.Error("Can't claim adapter {0} - it has no guid", tapAdapter.NetConnectionID);
            return;
        }
        log.Information("Claiming adapter {0} ({1})", tapAdapter.NetConnectionID, tapAdapter.Guid);
        // The setter keeps the stored name and rewrites the settings file with this guid.
        TapSettings.CurrentTapAdapterGuid = tapAdapter.Guid;
    }

    /// <summary>
    /// Settings from a version without guid ownership: adopt the existing adapter
    /// instead of installing another one.
    /// </summary>
    void AdoptExistingAdapter()
    {
        // Acts only while no guid is stored; after any claim it returns at once.
        if (!string.IsNullOrWhiteSpace(TapSettings.CurrentTapAdapterGuid))
        {
            return;
        }
        inspector.UpdateAdapter();
        if (inspector.UsedFallbackEnumeration || inspector.Adapter is null)
        {
            return;
        }
        // Claims the first adapter in enumeration order that carries an own name; if none does,
        // nothing is claimed and the next GetTapStatus reports NO_TAP_FOUND.
        TapAdapter namedAdapter = inspector.Adapter.FirstOrDefault(HasOwnName);
        if (namedAdapter is not null)
        {
            log.Information("Adopting existing adapter {0} from a previous version", namedAdapter.NetConnectionID);
            ClaimAdapter(namedAdapter);
        }
    }

    /// <summary>
    /// Installs an adapter and claims the one that appeared as a result. Never claims
    /// the first matching name - when another product renamed ours, that would take
    /// over its adapter.
    /// </summary>
    bool InstallAndClaim()
    {
        // Guids present before the install, compared case-insensitively; the adapter to claim must
        // have a guid not in this set.
        HashSet<string> before = new HashSet<string>(
            inspector.Adapter.Select(a => a.Guid).Where(g => !string.IsNullOrWhiteSpace(g)),
            StringComparer.OrdinalIgnoreCase);
        if (!factory.Install(inspector.Adapter))
        {
            return false;
        }
        inspector.UpdateAdapter();
        // If several new adapters appeared, only the first in enumeration order is claimed.
        TapAdapter newAdapter = inspector.Adapter.FirstOrDefault(a =>
            !string.IsNullOrWhiteSpace(a.Guid) &&
            !before.Contains(a.Guid) &&
            !IsExcluded(a));
        // The factory reported success but no new guid showed up; CheckAndRepair turns this false
        // into TAP_INSTALL_FAILED.
        if (newAdapter is null)
        {
            log.Error("No new adapter appeared after install, claiming nothing");
            return false;
        }
        ClaimAdapter(newAdapter);
        return true;
    }

    /// <summary>
    /// Each pass performs one action and then loops, so the next pass verifies the action's effect
    /// against a freshly read adapter list.
    /// </summary>
    public TapRepairStatus CheckAndRepair()
    {
        log.Information("Check and repair tap adapter...");
        log.Information("Current tap name " + TapSettings.CurrentTapName + ", owned adapter " + TapSettings.CurrentTapAdapterGuid);

        AdoptExistingAdapter();

        // Starts as null so the first pass can never look like a pass without progress.
        string lastState = null;
        for (int iteration = 1; iteration <= MAX_REPAIR_ITERATIONS; iteration++)
        {
            inspector.UpdateAdapter();
            if (inspector.UsedFallbackEnumeration)
            {
                log.Error("Adapter enumeration fell back to .net - driver version and adapter identity are unknown, repairing nothing");
                return TapRepairStatus.TAP_CHECK_FAILED;
            }

            TapAdapter okAdapter;
            TapStatus status = GetTapStatus(inspector, out okAdapter);

            string state = GetStateSignature(status);
            // An action reported success, yet status, adapter names and versions are unchanged, so
            // repeating it would loop. Example: a rename returns true but the adapter is still
            // named "Ethernet 3", giving the same "TAP_NAME_NOT_FOUND=>Ethernet 3|..." signature
            // twice.
            if (state == lastState)
            {
                log.Error($"Repair made no progress - still {status} after the last action reported success. Giving up.");
                return ToFailedStatus(status);
            }
            lastState = state;

            switch (status)
            {
                case TapStatus.NO_TAP_FOUND:
                    if (!InstallAndClaim())
                    {
                        return TapRepairStatus.TAP_INSTALL_FAILED;
                    }
                    break;
                case TapStatus.TAP_FOUND_BUT_INACTIVE:
                    // The same lookup GetTapStatus just used on the same list, so this is the
                    // adapter it found inactive.
                    TapAdapter inactive = GetOwnAdapter(inspector);
                    if (!factory.EnableTapAdapter(inactive))
                    {
                        return TapRepairStatus.TAP_ACTIVATE_FAILED;
                    }
                    break;
                case TapStatus.TAP_NAME_NOT_FOUND:
                    TapAdapter foundNotValidName = GetOwnAdapter(inspector);
                    // Tries the base name, then " #2", then " #3"; the name that sticks is stored
                    // so the next pass compares the adapter against it.
                    if (factory.RenameAdapter(foundNotValidName, TapSettings.TapName))
                    {
                        TapSettings.CurrentTapName = TapSettings.TapName;
                    }
                    else if (factory.RenameAdapter(foundNotValidName, TapSettings.TapName + " #2"))
                    {
                        TapSettings.CurrentTapName = TapSettings.TapName + " #2";
                    }
                    else if (factory.RenameAdapter(foundNotValidName, TapSettings.TapName + " #3"))
                    {
                        TapSettings.CurrentTapName = TapSettings.TapName + " #3";
                    }
                    else
                    {
                        return TapRepairStatus.TAP_RENAME_FAILED;
                    }
                    break;
                case TapStatus.TAP_OK:
                    // The name already equals CurrentTapName here; writing it persists it in the
                    // settings file, including when the getter had fallen back to TapName because
                    // no name was stored.
                    if (okAdapter is not null && !string.IsNullOrWhiteSpace(okAdapter.NetConnectionID))
                    {
                        TapSettings.CurrentTapName = okAdapter.NetConnectionID;
                    }
                    return TapRepairStatus.TAP_OK;
                case TapStatus.TAP_VERSION_INVALID:
                    if (!factory.Update(inspector.Adapter))
                    {
                        return TapRepairStatus.TAP_UPDATE_FAILED;
                    }
                    break;
            }
        }

        // Reached only when every pass performed a successful action that changed the signature.
        inspector.UpdateAdapter();
        TapStatus finalStatus = GetTapStatus(inspector);
        log.Error($"Giving up after {MAX_REPAIR_ITERATIONS} repair iterations, last status {finalStatus}");
        return ToFailedStatus(finalStatus);
    }

    string GetStateSignature(TapStatus status)
    {
        // Adapters appear in enumeration order, so a pass that only reorders the list also counts
        // as progress.
        IEnumerable<string> adapterSummary = inspector.Adapter is null
            ? Enumerable.Empty<string>()
            : inspector.Adapter.Select(a => a.NetConnectionID + "|" + a.Version);
        return status.ToString() + "=>" + string.Join(";", adapterSummary);
    }

    TapRepairStatus ToFailedStatus(TapStatus status)
    {
        // Maps the status still pending to the step that did not fix it; TAP_VERSION_INVALID and
        // every other status map to TAP_UPDATE_FAILED.
        return status switch
        {
            TapStatus.TAP_OK => TapRepairStatus.TAP_OK,
            TapStatus.NO_TAP_FOUND => TapRepairStatus.TAP_INSTALL_FAILED,
            TapStatus.TAP_FOUND_BUT_INACTIVE => TapRepairStatus.TAP_ACTIVATE_FAILED,
            TapStatus.TAP_NAME_NOT_FOUND => TapRepairStatus.TAP_RENAME_FAILED,
            _ => TapRepairStatus.TAP_UPDATE_FAILED
        };
    }

    TapStatus GetTapStatus(TapInspector inspector)
    {
        return GetTapStatus(inspector, out _);
    }

    /// <summary>
    /// Checks run in fixed order (presence, ownership, version, name, activity) and the first
    /// failure is returned, so an outdated, misnamed adapter is updated before it is renamed;
    /// adapter is set only on TAP_OK.
    /// </summary>
    TapStatus GetTapStatus(TapInspector inspector, out TapAdapter adapter)
    {
        log.Information("Check tap adapter...");
        adapter = null;

        if (inspector.Adapter is null || inspector.Adapter.Count == 0)
        {
            log.Information("No adapter found!");
            return TapStatus.NO_TAP_FOUND;
        }

        // Adapters exist but none is owned; reporting NO_TAP_FOUND makes repair install a new
        // adapter rather than take over another one.
        TapAdapter tapAdapter = GetOwnAdapter(inspector);
        if (tapAdapter is null)
        {
            log.Information("No adapter belonging to this product found!");
            return TapStatus.NO_TAP_FOUND;
        }

        log.Information("Checking adapter {0} {1} against required version {2}!", tapAdapter.NetConnectionID, tapAdapter.Version, minTapVersion);
        if (!inspector.CheckTapVersion(tapAdapter.Version, minTapVersion))
        {
            log.Information("No adapter found with correct version!");
            return TapStatus.TAP_VERSION_INVALID;
        }
        // Exact, case-sensitive comparison, unlike the case-insensitive HasOwnName.
        if (tapAdapter.NetConnectionID != TapSettings.CurrentTapName)
        {
            log.Information("No valid name found!");
            return TapStatus.TAP_NAME_NOT_FOUND;
        }
        if (!inspector.IsAdapterActive(tapAdapter))
        {
            log.Information("Found adapter is inactive!");
            return TapStatus.TAP_FOUND_BUT_INACTIVE;
        }
        adapter = tapAdapter;
        log.Information("Found adapter is ok!");
        return TapStatus.TAP_OK;
    }

    /// <summary>
    /// The own adapter by guid - falls back to the current name for settings files
    /// written by a version without guid ownership.
    /// </summary>
    TapAdapter GetOwnAdapter(TapInspector inspector)
    {
        if (inspector.Adapter is null || inspector.Adapter.Count == 0)
        {
            return null;
        }
        // With no stored guid, several adapters carrying own names resolve to the first in
        // enumeration order.
        return inspector.Adapter.FirstOrDefault(IsOwnAdapter);
    }
}
