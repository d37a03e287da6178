/*
 * Drives the game client through its account flows by clicking and typing on named GUI objects,
 * then checks the on-screen text, PlayerPrefs and the server's records. The flows covered are
 * email, demo and automatic login, account creation, quick start, the main menu and settings. Each
 * test starts with Game.Start and builds on shared helpers. NewAccount registers a user over the
 * network without logging in. OpenLoginDialog and TypeLogin walk the login dialog, and
 * NewAccountDialog and FillNewAccount walk account creation. Server records are read through
 * Account, which holds the lock on Game.Server.State.
 */
using System.Collections.Generic;
using System.Linq;
using CogNetwork;
using CogNetwork.DeckService;
using CogNetwork.MatchmakingService;
using CogNetwork.Shared;
using Account = GameServerStandIn.Account;
using GoalDef = GameServerStandIn.GoalDef;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
	public class AccountTests
	{
		/// <summary>
		/// Path prefixes for the cloned OK dialog's box and the main menu contents; lookups append
		/// a child path to them, such as "Title" or "OKButton".
		/// </summary>
		const string Ok = "OkDialog(Clone)/DialogBox/";
		const string Menu = "MainMenuContents(Clone)/";

		/// <summary>
		/// Finds the server-side record for a user name while holding the state's lock, so the
		/// lookup never races the server changing accounts; callers poll it inside Game.Until.
		/// </summary>
		static Account Account(string name)
		{
			lock (Game.Server.State) return Game.Server.State.FindUser(name);
		}

		// an account made through the game's CreateUserRequest, not logged in
		static string NewAccount()
		{
			// Catch is called before Send, and the wait ends once the returned list holds an
			// entry; the account exists but the client stays logged out.
			string name = Game.NewName();
			List<Dictionary<string, object>> created = Shell.Catch("cogAccountCreated");
			CogNetworkController.Instance.Send(new CreateUserRequest { name = name, password = Game.Password, email = name + "@example.com", version = "1" });
			Game.Until(() => created.Count > 0, "account " + name);
			return name;
		}

		static void AwaitOkDialog(string title)
		{
			// The null check comes first so Shell.Text is read only once the title object exists;
			// until then the condition short-circuits to false.
			Game.Until(() => Player.Find(Ok + "Title") != null && Shell.Text(Ok + "Title") == title, title);
		}

		static void OpenLoginDialog(string button)
		{
			// Play on the main menu opens the login dialog, and the button picks the kind of login
			// ("EmailButton", "DemoButton") or account creation; a tenth of a second of game time
			// lets the chosen dialog appear.
			Player.Click(Menu + "Buttons/Play");
			Player.Click("LoginDialog(Clone)/DialogBox/" + button);
			Game.Run(0.1f);
		}

		static void TypeLogin(string name, string password)
		{
			// Fields are found by name, so whichever login dialog is open receives them and its
			// login button submits.
			Player.Type("UsernameInput", name);
			Player.Type("PasswordInput", password);
			Player.Click("DialogBox/LoginButton");
		}

		// the starting deck and a bot game where it is the player's turn
		static void DeckAndBotGame(string name)
		{
			// Faction 1 gives the account its starting deck; the bot game is requested with deck
			// id 1 only once the account holds exactly that one deck.
			CogNetworkController.Instance.Send(new ChooseDeckRequest { factionId = 1 });
			Game.Until(() => Account(name).Decks.Count == 1, "the starting deck");
			CogNetworkController.Instance.Send(new CreateBotGameRequest { deckId = 1 });
			// Done when any server game has a side for this account's id; the lock covers the
			// enumeration of Games as well as the nested Account lookup, which re-enters the same
			// lock.
			Game.Until(() => { lock (Game.Server.State) return Game.Server.State.Games.Any(g => g.Of(Account(name).Id) != null); }, "the bot game");
		}

		static void NewAccountDialog(string faction)
		{
			// Creation goes through the login dialog, then the faction's button on the picker, and
			// ends when the creation dialog is up.
			OpenLoginDialog("CreateAccountButton");
			Player.Click("PickFaction(Clone)/" + faction + "Button/ButtonImage");
			Shell.Await("CreateUserDialog(Clone)");
		}

		static void FillNewAccount(string name, string password, string confirm)
		{
			Player.Type("EmailInput", name + "@example.com");
			Player.Type("AUsername/UsernameInput", name);
			Player.Type("Password/PasswordInput", password);
			// The confirmation is typed separately so a test can give one that differs from the
			// password.
			Player.Type("PasswordConfirm/PasswordInput", confirm);
			Player.Click("CreateUserDialog(Clone)/DialogBox/SaveButton");
		}

		[Fact]
		public void LoggingInByEmailShowsThePlayerWhoThenPicksAFactionFromItsDetails()
		{
			Game.Start();
			string name = NewAccount();
			OpenLoginDialog("EmailButton");
			TypeLogin(name, Game.Password);
			// IsLoggedIn itself is the polled condition.
			Game.Until(CogSession.IsLoggedIn, "the login");
			Shell.Await("PickFaction(Clone)");
			// After an email login the email dialog is gone, the picker offers no returning-player
			// login, and the name appears in the profile, the sidebar and the saved cogUsername.
			Assert.Null(Player.Find("LoginDialogEmail(Clone)"));
			Assert.Null(Player.Find("PickFaction(Clone)/Returning/LoginButton"));
			Assert.Equal(name, Shell.Text(Menu + "ProfileInfo/PlayerName/Name"));
			Assert.Equal(name, Shell.Text("SideBar/PositionNode/TopPortion/LoggedInContent/UserName"));
			Assert.Equal(name, PlayerPrefs.GetString("cogUsername"));

			// Choosing the Ember card opens its details; selecting there stores faction 3 on the
			// server, as asserted, starts the first tutorial and closes both dialogs.
			Player.Click("PickFaction(Clone)/EmberCard/CardBlackBg");
			Shell.Await("FactionDetailDialog(Clone)");
			Assert.Equal("EMBERCULT", Shell.Text("FactionDetailDialog(Clone)/DialogBox/FactionLabel"));
			Assert.StartsWith("Embercult:", Shell.Text("FactionDetailDialog(Clone)/DialogBox/FactionTextLabel"));
			Player.Click("FactionDetailDialog(Clone)/DialogBox/SelectButton");
			Game.Until(() => CogGameManager.Instance.ScenarioToLoad != null, "the first tutorial");
			Assert.Equal(3L, Account(name).FactionId);
			Assert.Null(Player.Find("PickFaction(Clone)"));
			Assert.Null(Player.Find("FactionDetailDialog(Clone)"));
		}

		[Fact]
		public void AnEmptyFieldOrAWrongPasswordDoesNotLogIn()
		{
			Game.Start();
			string name = NewAccount();
			OpenLoginDialog("EmailButton");
			// An empty password brings up the "Invalid Username" dialog; after OK, a wrong
			// password brings up "Unable to Log In". Neither attempt logs in or saves a password.
			TypeLogin(name, "");
			Shell.Await(Ok + "Title");
			Assert.Equal("Invalid Username", Shell.Text(Ok + "Title"));
			Player.Click(Ok + "OKButton");
			TypeLogin(name, "wrong");
			AwaitOkDialog("Unable to Log In");
			Assert.StartsWith("Invalid username or password", Shell.Text(Ok + "MessageLabel"));
			Assert.False(CogSession.IsLoggedIn());
			Assert.False(PlayerPrefs.HasKey("cogPassword"));
			Player.Click(Ok + "OKButton");
			// After the last OK, the email login dialog stays open for another try.
			Game.Run(0.1f);
			Assert.NotNull(Player.Find("LoginDialogEmail(Clone)"));
		}

		[Fact]
		public void TheMainMenuLogsInWithTheSavedNameAndPassword()
		{
			Game.Start();
			string name = NewAccount();
			// The name and password are saved before the menu opens; switching to Settings and
			// back reopens the main menu, and the test waits for it to log in with the saved pair.
			CogUtil.WriteSaveDataString("cogUsername", name);
			CogUtil.WriteSaveDataString("cogPassword", Game.Password);
			CogWindowController.Instance.OpenWindow(CogWindowController.Menus.Settings);
			CogWindowController.Instance.OpenWindow(CogWindowController.Menus.MainMenu);
			Game.Until(() => Shell.Text(Menu + "ProfileInfo/PlayerName/Name") == name, "the automatic login");
			Assert.True(CogSession.IsLoggedIn());
		}

		[Fact]
		public void TheDemoLoginWaitsForAGameWhereItIsThePlayersTurn()
		{
			Game.Start();
			string name = Game.SignUpAndLogIn();
			DeckAndBotGame(name);
			// Logging out leaves the bot game on the server; Catch is set up before the demo login
			// so its cogGameRetrieved notification is recorded.
			CogPlayerController.Instance.Logout();
			List<Dictionary<string, object>> games = Shell.Catch("cogGameRetrieved");
			OpenLoginDialog("DemoButton");
			TypeLogin(name, Game.Password);
			Game.Until(() => games.Count > 0, "the game of the demo");
			// The retrieved game must have succeeded, be on the player's turn and be of game type
			// 3.
			Assert.True((bool)games[0]["success"]);
			Assert.True((bool)games[0]["currentTurn"]);
			Assert.Equal(3, ((GameType)games[0]["gameType"]).id);
		}

		[Fact]
		public void ANewAccountPicksItsFactionAndStartsTheFirstTutorial()
		{
			Game.Start();
			string name = Game.NewName();
			// Picking Stone must store faction 1 and give the account exactly one deck by the time
			// the tutorial loads.
			NewAccountDialog("Stone");
			FillNewAccount(name, Game.Password, Game.Password);
			Game.Until(() => CogGameManager.Instance.ScenarioToLoad != null, "the first tutorial");
			Assert.Equal(CogConstants.GameType.Tutorial, CogGameManager.Instance.CurrentGameType);
			Assert.Equal(name, CogSession.GetUsername());
			Assert.Equal(1L, Account(name).FactionId);
			Assert.Single(Account(name).Decks);
		}

		[Fact]
		public void ANewAccountNeedsMatchingPasswordsAndAFreeName()
		{
			Game.Start();
			string taken = NewAccount();
			NewAccountDialog("Briar");
			// The first try has a mismatched confirmation; the second uses the already taken name
			// with matching passwords and is refused as "Username already exists". The creation
			// dialog stays open throughout.
			FillNewAccount(taken, Game.Password, "other");
			Shell.Await(Ok + "Title");
			Assert.Equal("Your password and password confirmation do not match.", Shell.Text(Ok + "MessageLabel"));
			Player.Click(Ok + "OKButton");
			FillNewAccount(taken, Game.Password, Game.Password);
			AwaitOkDialog("Account Creation Failed");
			Assert.Equal("Username already exists. Please try a different name.", Shell.Text(Ok + "MessageLabel"));
			Assert.False(CogSession.IsLoggedIn());
			Player.Click(Ok + "OKButton");
			Game.Run(0.1f);
			Assert.NotNull(Player.Find("CreateUserDialog(Clone)"));
		}

		// the quick start from the new account dialog up to the dialog that saves the named player
		static void QuickStart(string name)
		{
			NewAccountDialog("Briar");
			Player.Click("CreateUserDialog(Clone)/DialogBox/QuickStartButton");
			Shell.Await("SaveNameDialog(Clone)");
			Player.Type("UsernameInput", name);
			Player.Click("SaveNameDialog(Clone)/DialogBox/OKButton");
			// OK is clicked twice in a row after the first OK button appears; the flow ends at the
			// save-data dialog, where callers choose between saving an email or a password.
			Shell.Await(Ok + "OKButton");
			Player.Click(Ok + "OKButton");
			Player.Click(Ok + "OKButton");
			Shell.Await("SaveDataDialog(Clone)");
		}

		[Fact]
		public void AQuickStartSavesANameAndAnEmailOnly()
		{
			Game.Start();
			string name = Game.NewName();
			QuickStart(name);
			// Saving an email only: the server account must get its own password, not the literal
			// "password", and that same password is saved locally under cogPassword.
			Player.Type("EmailInput", name + "@example.com");
			Player.Click("SaveDataDialog(Clone)/DialogBox/SaveButton");
			Game.Until(CogSession.IsLoggedIn, "the login of the saved name");
			Assert.Equal(name, CogSession.GetUsername());
			// a password of its own, kept for the auto-login, not one that every such account shares
			Assert.NotEqual("password", Account(name).Password);
			Assert.Equal(Account(name).Password, CogUtil.ReadSaveDataString("cogPassword"));
		}

		[Fact]
		public void AQuickStartSavesANameAndAPasswordOnly()
		{
			Game.Start();
			string name = Game.NewName();
			QuickStart(name);
			// Declining the email leads to the password dialog; the account then holds the typed
			// password and an empty email, and the faction picker follows the login.
			Player.Click("SaveDataDialog(Clone)/DialogBox/NoThanksButton");
			Shell.Await("SavePasswordDialog(Clone)");
			Player.Type("Password/Input", Game.Password);
			Player.Type("RePassword/Input", Game.Password);
			Player.Click("SavePasswordDialog(Clone)/LoginContent/OKButton");
			Game.Until(CogSession.IsLoggedIn, "the login of the saved name");
			Shell.Await("PickFaction(Clone)");
			Assert.Null(Player.Find("SavePasswordDialog(Clone)"));
			Assert.Equal(Game.Password, Account(name).Password);
			Assert.Equal("", Account(name).Email);
		}

		[Fact]
		public void TheWelcomeNamesThePickedFaction()
		{
			Game.Start();
			NewAccountDialog("Ember");
			// The welcome names the faction picked on the way in (Ember gives "Welcome to
			// EMBERCULT!"), and Next returns to the creation dialog.
			Player.Click("CreateUserDialog(Clone)/WelcomeButton");
			Shell.Await("WelcomeToFactionDialog(Clone)");
			Assert.Equal("Welcome to EMBERCULT!", Shell.Text("WelcomeToFactionDialog(Clone)/DialogBox/Title"));
			Player.Click("WelcomeToFactionDialog(Clone)/DialogBox/NextButton");
			Shell.Await("CreateUserDialog(Clone)");
		}

		[Fact]
		public void AfterLoginTheMenuShowsBalancesRankAndOneYourMoveEachGame()
		{
			Game.Start();
			string name = Game.SignUpAndLogIn();
			DeckAndBotGame(name);
			// Grants 150 and 7, which the assertions below read back as coins and crystals.
			Game.Server.Grant(name, 2, 150);
			Game.Server.Grant(name, 1, 7);
			// Switching to Settings and back reopens the main menu, so it rebuilds its profile and
			// notification display.
			CogWindowController.Instance.OpenWindow(CogWindowController.Menus.Settings);
			CogWindowController.Instance.OpenWindow(CogWindowController.Menus.MainMenu);
			// The single bot game, on the player's turn, must show as a your-move count of "1".
			Game.Until(() => Player.Find(Menu + "Buttons/Notify/NotifyLabel") != null && Shell.Text(Menu + "Buttons/Notify/NotifyLabel") == "1", "the your-move count");
			// The balance refresh is requested before the coins wait, which must see "150".
			CogPlayerController.RequestBalanceRefresh();
			Game.Until(() => Shell.Text(Menu + "ProfileInfo/Balances/Coins/CoinAmount") == "150", "the coins");
			Assert.Equal("7", Shell.Text(Menu + "ProfileInfo/Balances/Crystals/CrystalAmount"));
			Assert.Equal("150", Shell.Text("SideBar/PositionNode/TopPortion/Currency/Label"));
			Assert.NotNull(Player.Find(Menu + "ProfileInfo/Rank/RankIcon"));
			// The client's rank, a server property and a goal id must all match what the server
			// holds.
			lock (Game.Server.State) Assert.Equal(Game.Server.State.Rank(Account(name)), CogPlayerController.Instance.Player.Ranking);
			Assert.Equal(Game.Server.State.Properties["game.maximumTurnRewardsBot"], CogServerPropertiesController.Instance.GetStringForkey("game.maximumTurnRewardsBot"));
			GoalDef goal = Game.Server.State.Content.Goals[0];
			Assert.Equal(goal.Id, CogGoalsController.Instance.GetIdForGoal(goal.Name));

			// Asking again for the open games and running a second must leave the count at "1",
			// not count the same game twice.
			CogNetworkController.Instance.Send(CogCurrentGamesMenuController.CreateGameListRequest(EGameListFilter.OPEN));
			Game.Run(1);
			Assert.Equal("1", Shell.Text(Menu + "Buttons/Notify/NotifyLabel"));
		}

		[Fact]
		public void SettingsToggleSoundAndMusicLogOutAndStartANewUser()
		{
			Game.Start();
			string name = Game.SignUpAndLogIn();
			Player.Click("SideBar/PositionNode/Buttons/Settings");
			Shell.Await("SettingsMenu(Clone)");
			const string Content = "SettingsMenu(Clone)/Content/";
			// The status line shows the name in upper case; sound starts On, and after both
			// toggles sound and music are Off, muted, and saved as cogSoundEffectsEnabled 0.
			Assert.Equal("Logged in as " + name.ToUpper(), Shell.Text(Content + "LoginStatus"));
			Assert.Equal("On", Shell.Text(Content + "SoundButton/Label"));
			Player.Click(Content + "SoundButton");
			Player.Click(Content + "MusicButton");
			Assert.Equal("Off", Shell.Text(Content + "SoundButton/Label"));
			Assert.Equal("Off", Shell.Text(Content + "MusicButton/Label"));
			Assert.True(CogSoundController.Instance.Muted && CogSoundController.Instance.MusicMuted);
			Assert.Equal(0, PlayerPrefs.GetInt("cogSoundEffectsEnabled"));

			// The in-game options dialog reads the same music setting: it shows Off, and its
			// toggle turns music back on.
			CogWindowController.Instance.OpenWindow("Menus/Dialogs/InGameOptionsDialog", true);
			Shell.Await("InGameOptionsDialog(Clone)");
			Assert.Equal("Off", Shell.Text("InGameOptionsDialog(Clone)/DialogBox/MusicButton/Label"));
			Player.Click("InGameOptionsDialog(Clone)/DialogBox/MusicButton");
			Assert.Equal("On", Shell.Text("InGameOptionsDialog(Clone)/DialogBox/MusicButton/Label"));
			Assert.False(CogSoundController.Instance.MusicMuted);
			Player.Click("InGameOptionsDialog(Clone)/DialogBox/CloseButton");

			// After logout, both status texts read "Not logged in" and the logout button is gone;
			// New user opens the faction picker and the saved cogUsername key has been removed.
			Player.Click(Content + "LogoutButton");
			Game.Run(0.1f);
			Assert.False(CogSession.IsLoggedIn());
			Assert.Equal("Not logged in", Shell.Text(Content + "LoginStatus"));
			Assert.Equal("Not logged in", Shell.Text("SideBar/PositionNode/TopPortion/LoggedInContent/UserName"));
			Assert.Null(Player.Find(Content + "LogoutButton"));
			Player.Click(Content + "NewUserButton");
			Shell.Await("PickFaction(Clone)");
			Assert.False(PlayerPrefs.HasKey("cogUsername"));
		}
	}
}
