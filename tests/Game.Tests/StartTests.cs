using CogNetwork;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
	public class StartTests
	{
		[Fact]
		public void FirstSceneLoadsPersistenceAndWakesTheSingletons()
		{
			Game.Start();
			Game.Run(0.2f);
			Assert.NotNull(Player.Find("Persistence(Clone)"));
			Assert.NotNull(CogNetworkController.Instance);
			Assert.NotNull(CogWindowController.Instance);
			Assert.NotNull(CogEventController.Instance);
			Assert.NotNull(CogStartupController.Instance);
			Assert.NotNull(CogLobbyChatNetworkController.Instance);
		}

		[Fact]
		public void TheMainMenuOpensLoggedOutAndItsMenusAskForALogin()
		{
			Game.Start();
			Game.Run(0.2f);
			Assert.Equal("Not logged in", Shell.Text("MainMenuContents(Clone)/ProfileInfo/PlayerName/Name"));
			Assert.Equal("Not logged in", Shell.Text("SideBar/PositionNode/TopPortion/LoggedInContent/UserName"));
			Assert.Null(Player.Find("MainMenuContents(Clone)/ProfileInfo/Balances"));
			Player.Click("MainMenuContents(Clone)/Buttons/Store");
			Assert.NotNull(Player.Find("LoginDialog(Clone)"));
			Assert.NotNull(Player.Find("MainMenuContents(Clone)"));
		}

		[Fact]
		public void AnAccountCreatedThroughTheGameLogsIn()
		{
			Game.Start();
			string name = Game.SignUpAndLogIn();
			Assert.Equal(name, CogSession.GetUsername());
		}
	}
}
