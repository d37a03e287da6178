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
		public void AnAccountCreatedThroughTheGameLogsIn()
		{
			Game.Start();
			string name = Game.SignUpAndLogIn();
			Assert.Equal(name, CogSession.GetUsername());
		}
	}
}
