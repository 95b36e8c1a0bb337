/*
 * Checks the plug-in at host level: that it loads with its commands and panel, that an unknown
 * command is reported, and that commands run through Host.RunCommand are gated first by the EULA
 * prompt and then by the licence check.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Hosting;
using Rhino.UI;
using TELSAZO.Pack.UI;
using Xunit;

namespace ValreLix.Tests;

public class HostTests
{
	[Fact]
	public void Plugin_loads_opens_its_panel_and_reports_an_unknown_command()
	{
		var doc = TestHost.NewDocument();
		Host.RaiseIdle();

		Assert.Contains(TestHost.PlugIn, Host.PlugIns);
		Assert.True(Host.Commands.ContainsKey("DLPKLoadTemplate"));
		Assert.IsType<EtoMainPanel>(Panels.GetPanel<EtoMainPanel>(doc));

		var text = TestHost.Output(() => Host.RunCommand("DLPKNoSuchCommand"), out var result);
		Assert.Equal(Result.UnknownCommand, result);
		Assert.Contains("Unknown command: DLPKNoSuchCommand", text);
	}

	[Fact]
	public void Eula_is_asked_once_and_a_gated_command_then_stops_at_the_licence()
	{
		var plugIn = TestHost.PlugIn;
		TestHost.NewDocument();
		// Removing the stored acceptance makes the next command ask for the EULA again.
		plugIn.Settings.DeleteItem(TELSAZO.Pack.Data.SettingKeys.EULA_ACCEPTANCE_KEY);

		TestHost.AnswerEula(false);
		TestHost.Output(() => Host.RunCommand("DLPKLoadTemplate"), out var declined);
		Assert.Equal(Result.Failure, declined);
		Assert.False(TELSAZO.Licensing.EULAManagement.EnsureUserHasAcceptedEULA(plugIn));

		TestHost.AnswerEula(true);
		var text = TestHost.Output(() => Host.RunCommand("DLPKLoadTemplate"), out var gated);
		// After the EULA is accepted the command still fails, now at the licence check.
		Assert.Equal(Result.Failure, gated);
		Assert.Contains(TELSAZO.Pack.Language.Strings.LicenseNotValid, text);

		Eto.Forms.UserQueue.Clear();
		text = TestHost.Output(() => Host.RunCommand("DLPKAudit"), out gated);
		// The audit is refused before it can open any dialog.
		Assert.Empty(Eto.Forms.UserQueue.Shown);
		Assert.Contains(TELSAZO.Pack.Language.Strings.LicenseNotValid, text);
		Assert.False(TELSAZO.Pack.Licensing.LicenseSpringLicensing.IsValid);
	}
}
