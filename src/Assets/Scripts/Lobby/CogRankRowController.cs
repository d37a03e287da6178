using System.Collections.Generic;
using CogNetwork;
using UnityEngine;
using CogNetwork.GameService;

public class CogRankRowController : CogMonoBehaviour 
{
	public Rank Rank;
	public int Position;
	
	protected override void Start()
	{
		base.Start();
		//Recieve notifications so that only the most recently selected row is highlighted
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "RANK_SELECTED", OnOtherRankSelected);
	}
	
	//Populate the row with data.
	public void PopulateWithRank(int position, Rank rank)
	{
		Rank = rank;
		Position = position;
		//If we don't have a rank we don't have any other data.
		if(rank == null)
		{
			//The key for "Unknown Error" in the Language Data csv.
			transform.FindChild("PlayerName").GetComponent<CogTextMesh>().SetPreParsedText("UnknownError");
			transform.FindChild("PlayerHighlight").gameObject.SetActive(false);
			transform.FindChild("TopHighlight").gameObject.SetActive(false);
			return;
		}
		
		//If we don't have division points don't render.
		int divPoints = 0;
		if(rank.divisionPoints.HasValue)
		{
			divPoints = rank.divisionPoints.Value;
		}
		
		//Show player highlight if we are rendering the logged in player's rank
		bool isSelf = CogPlayerController.Instance.Player != null && rank.userId == CogPlayerController.Instance.Player.UserId;
		transform.FindChild("PlayerHighlight").gameObject.SetActive(isSelf);

		//Show topHighlight for the top rank unless it is the player's own.
		transform.FindChild("TopHighlight").gameObject.SetActive(rank.rank == 1 && isSelf == false);
		
		RefreshWinsLosses();
		RefreshFaction();
		RefreshDivisionIcon();
		RefreshRankIcon();
		
		//fill in data
		transform.FindChild("PlayerName").GetComponent<CogTextMesh>().SetPreParsedText(rank.username);
		transform.FindChild("Points").GetComponent<CogTextMesh>().SetPreParsedText(string.Empty);
		
		transform.FindChild("Rank").GetComponent<CogTextMesh>().SetPreParsedText(rank.rank.ToString());

		CogButton btn = transform.FindChild("Button").GetComponent<CogButton>();
		btn.ButtonPressedEvent += OnRankSelected;
	}
	
	protected void RefreshWinsLosses()
	{
		//get wins.
		int rankedGamesPlayed = 0;
		if(Rank.rankedGamesPlayed.HasValue)
		{
			rankedGamesPlayed = Rank.rankedGamesPlayed.Value;
		}
		
		int wins = 0;
		if(Rank.rankedGamesWon.HasValue)
		{
			wins = Rank.rankedGamesWon.Value;
		}

		//Set the text for each
		int losses = 0;
		if(rankedGamesPlayed > 0)
		{
			losses = rankedGamesPlayed - wins;			
		}
		
		transform.FindChild("Wins").GetComponent<CogTextMesh>().SetPreParsedText(wins.ToString());
		transform.FindChild("Losses").GetComponent<CogTextMesh>().SetPreParsedText(losses.ToString());
	}
	
	protected void RefreshDivisionIcon()
	{
		string divisionSprite = CogUtil.GetDivisionIconFromId(Rank.divisionId);
		var divisionIcon = transform.FindChild("DivisionIcon").GetComponent<tk2dSprite>();
		divisionIcon.spriteId = divisionIcon.GetSpriteIdByName(divisionSprite);
	}
	
	protected void RefreshRankIcon()
	{
		string rankSprite = CogUtil.GetRankIconFromRank(Rank.rank);
		var rankIcon = transform.FindChild("RankIcon").GetComponent<tk2dSprite>();
		rankIcon.spriteId = rankIcon.GetSpriteIdByName(rankSprite);
	}
	
	protected void RefreshFaction()
	{
		CogConstants.Faction faction = CogUtil.GetFactionFromServerID(Rank.favoriteFactionId);
		string factionSprite = string.Empty;
		
		//default to statonehold icon.
		if(faction == CogConstants.Faction.None || faction == CogConstants.Faction.Stonehold)
		{
			factionSprite = "faction_icon_sm_stone";
		}
		else if(faction == CogConstants.Faction.Briarwood)
		{
			factionSprite = "faction_icon_sm_briar";
		}
		else
		{
			factionSprite = "faction_icon_sm_ember";
		}
		
		var factionIcon = transform.FindChild("Faction").GetComponent<tk2dSprite>();
		factionIcon.spriteId = factionIcon.GetSpriteIdByName(factionSprite);
	}
	
	private void OnOtherRankSelected(Dictionary<string, object> notificationData)
	{
		//Some other rank was selected; remove the highlight
		transform.FindChild("TopHighlight").gameObject.SetActive(false);
	}
	
	//Called when the row is selected; highlight row, show player profile on right side, etc.
	private void OnRankSelected(CogButton source)
	{
		//data.
		CogNotificationController.Instance.SendNotification("RANK_SELECTED","rank", Rank);
		
		//highlight
		transform.FindChild("TopHighlight").gameObject.SetActive(true);

	}
	
	protected override void OnDestroy()
	{
		//cleanup
		base.OnDestroy();
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "RANK_SELECTED", OnOtherRankSelected);
	}
}
