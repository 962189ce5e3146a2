using JALVIVIK.Heartbeat.Interfaces.Dto;
using JALVIVIK.VPN.Client.Models;
using JALVIVIK.VPN.Client.UserInterface.Models;
using JALVIVIK.VPN.Client.UserInterface.ViewHelpers;
using JALVIVIK.VpnTap.Modules;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace Tests.UI;

public class ClientErrorHandlerTests
{
    /// <summary>
    /// The adapter name is read from configuration and goes into the TAP_INVALID message checked at
    /// the end.
    /// </summary>
    private readonly ClientErrorHandler errors = new(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
    {
        ["Settings:TapAdapterName"] = "BLX-TAP",
    }).Build());

    [Fact]
    public void AHigherOrEqualPriorityReplacesTheShownErrorAndResetClearsOnlyItsType()
    {
        errors.AddWwhError(WwhError.CONNECT_FAILED);
        errors.AddVpnError(VpnError.CONNECT_FAILED);
        // This WWH error ranks below the VPN error already shown, so the VPN message stays.
        errors.AddWwhError(WwhError.AUTH_FAILED);
        Assert.Equal(VpnConnectTests.GenericText("VpnConnectFailed"), errors.GetCurrentError().Message);

        errors.AddVpnError(VpnError.AUTH_FAILED);
        Assert.Equal(VpnConnectTests.GenericText("VpnAuthFailed"), errors.GetCurrentError().Message);

        // A TAP error is kept as a CLIENT error, so resetting the VPN type leaves it shown.
        errors.AddTapError(TapStatus.NO_TAP_FOUND);
        errors.AddVpnError(VpnError.CONNECT_FAILED);
        errors.ResetError(ClientErrorType.VPN);
        Assert.Equal(ClientErrorType.CLIENT, errors.GetCurrentError().Type);

        errors.ResetError(ClientErrorType.CLIENT);
        Assert.Null(errors.GetCurrentError());
    }

    [Fact]
    public void AnExpiredErrorIsNotShownAndGivesWayToALowerPriority()
    {
        errors.AddError(new ClientError { Priority = ClientErrorPriority.critical, Type = ClientErrorType.CLIENT, Message = "old", Expiration = DateTime.Now.AddSeconds(-1) });
        errors.AddWwhError(WwhError.CONNECT_TIMEOUT);
        Assert.Equal(ClientErrorType.WWH, errors.GetCurrentError().Type);

        errors.AddError(new ClientError { Priority = ClientErrorPriority.critical, Type = ClientErrorType.CLIENT, Message = "expired", Expiration = DateTime.Now.AddSeconds(-1) });
        Assert.Null(errors.GetCurrentError());
    }

    [Fact]
    public void AnUnusableAdapterIsNamedAndOkClearsTheVpnError()
    {
        errors.AddVpnError(VpnError.TAP_INVALID);
        // The adapter name is the second format argument and the first is left empty, so only the
        // message's end is compared.
        Assert.EndsWith(string.Format(VpnConnectTests.GenericText("TapInvalid"), "", "BLX-TAP"), errors.GetCurrentError().Message);

        errors.AddVpnError(VpnError.OK);
        Assert.Null(errors.GetCurrentError());
    }
}
