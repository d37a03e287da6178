/*
 * Starts the game logged out and checks that the main menu shows "Not logged in", hides the rank,
 * balances and notify entries, and opens a login dialog when the store is clicked.
 */
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
	public class StartTests
	{
		[Fact]
		public void TheFirstSceneOpensTheMainMenuLoggedOutAndItsMenusAskForALogin()
		{
			Game.Start();
			Game.Run(0.2f);
			Assert.NotNull(Player.Find("Persistence(Clone)"));
			Assert.Equal("Not logged in", Shell.Text("MainMenuContents(Clone)/ProfileInfo/PlayerName/Name"));
			Assert.Equal("Not logged in", Shell.Text("SideBar/PositionNode/TopPortion/LoggedInContent/UserName"));
			Assert.Null(Player.Find("MainMenuContents(Clone)/ProfileInfo/Rank"));
			Assert.Null(Player.Find("MainMenuContents(Clone)/ProfileInfo/Balances"));
			Assert.Null(Player.Find("MainMenuContents(Clone)/Buttons/Notify"));
			Assert.Null(Player.Find("LoginDialog(Clone)"));
			Player.Click("MainMenuContents(Clone)/Buttons/Store");
			// The login dialog opens over the main menu, which stays in place.
			Assert.NotNull(Player.Find("LoginDialog(Clone)"));
			Assert.NotNull(Player.Find("MainMenuContents(Clone)"));
		}
	}
}
