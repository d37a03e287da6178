using System;
using System.Collections.Generic;
using CogNetwork;
using CogNetwork.GameService;
using UnityEngine;

public class CogRankingListController : CogListController 
{	
	//A filtered rank list that is used to keep track of what is being shown on screen and avoid repeat pages.
	private List<Rank> _ranks;
	
	private GameObject _instructions;
	private GameObject _selectedRank;
	
	protected override void Start()
	{
		base.Start();
		
		Transform instructinosTransform = _listContent.FindChild("RankInstructions");
		if(instructinosTransform != null)
		{
			_instructions = instructinosTransform.gameObject;
		}
		
		Transform selectedTransform = _listContent.FindChild("SelectedRank");
		if(selectedTransform != null)
		{
			_selectedRank = selectedTransform.gameObject;
		}
		
		//The first message will have no count; use this as default
		TotalCount = 100;
		//Add listeners
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogRankingsRetrieved", OnRankingsReceived);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "RANK_SELECTED", OnRankSelected);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "ViewRank", OnViewRank);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "BackFromRankingStats", OnBackFromRankingStats);

	}
	
	protected override void ShowPageHelper(int page)
	{	
		if(_ranks.Count == 0) return;
	
		_pagination.gameObject.SetActive(true);
		//Starting y position
		float curY = StartingYPosition;
		//Indices are 1 based for ranks
		int rankIndex = 1;
		
		//Iterate over all ranks and render the appropriate amount to fill the page.
		foreach(var rank in _ranks)
		{
			//Skip any ranks before this page.
			if(page * RowsPerPage >= rankIndex) 
			{
				rankIndex++;
				continue;
			}
			//If we are past the requested page, break out of the block
			if(rankIndex > (page + 1) * RowsPerPage) break;
			
			//If we get to this point we are within the bounds of the requested page
			//Instantiate a row.
			GameObject rowObject = (GameObject)Instantiate(RowPrefab);
			
			//Populate the row with data.
			CogRankRowController rowController = rowObject.GetComponent<CogRankRowController>();
			rowController.PopulateWithRank(rankIndex++, rank);
			
			//Parent the row to _list.
			rowObject.transform.parent = _list;
			
			//Set the position of the row
			rowObject.GetComponent<CogScaleTransformBehavior>().SetLocalPosition(new Vector3(0, curY, 0));
			//Decrement by YOffsetPerRow for the next row.
			curY = curY - YOffsetPerRow;
		}
		
	}
	//Called on subclasses to load a given page.
	//Subclasses are responsible for whatever network request is necessary to do this, this class only
	//makes sure the requested page is a valid page and that a request is not repeated.
	protected override void RequestPage(int page)
	{
		//prepare and send data to the server.
		GetRankingsRequest request = new GetRankingsRequest();
		request.page = page;
		request.resultsPerPage = RowsPerPage;
		CogNetworkController.Instance.Send(request);
	}
	
	//Handle the resulting data from a GetRankingsRequest
	private void OnRankingsReceived(Dictionary<string, object> notificationData)
	{
		bool success = (bool)notificationData["success"];
		
		if(success)
		{
			//We've gotten the page, Initialize as necessary.
			if(_ranks == null)
			{
				_ranks = new List<Rank>();
			}
			
			List<Rank> receivedRanks = null;
			//rankings may return empty if we request a page that we don't have ranks for.
			if(notificationData.ContainsKey("rankings"))
			{
				receivedRanks =	(List<Rank>)notificationData["rankings"];
			}
			//This is O(NlogN) (if List is an ArrayList (using what I know about how it allocates memory)) where UpdatePage() is O(n)
			//So this would be O(ClogC) where C is the number of ranks we've queried, although it's O(1) for n after the first n.
			//May have to come back and optimize this one day, but this solution works for our current needs (20 page limit).
			if(notificationData.ContainsKey("count"))
			{
				TotalCount = (long)notificationData["count"];
			}
			//If the page was empty don't update the ranks.
			if(receivedRanks != null)
			{	
				//Assuming the server responded with the correctly sorted list.
				//Filter into existing ranks.
				_ranks.AddRange(receivedRanks);
				//If server sent them inproperly sorted, this would sort them anyway
				//O(NLogN) where N is the number of ranks we've collected so far
				//This is acceptable because we have a 20 page limit and it's
				//a relatively inexpensive compare (int == int || string == string)
				//This would only be expensive if example the sort function was expensive.
				//Handling all cases where _ranks has users with the same ranks could be expensive
				_ranks.Sort( (CogNetwork.GameService.Rank r1, CogNetwork.GameService.Rank r2) => 
        {
					//Sort by rank first.
	                if (r1.rank > r2.rank) return 1;
	                if (r2.rank > r1.rank) return -1;
	                //If we are here both ranks are the same
	                //Next sort by who has more wins (RANKED WINS) LMAO
	                if (r1.rankedGamesWon.HasValue)
	                {
	                    if (r2.rankedGamesWon.HasValue)
	                    {
	                        if (r2.rankedGamesWon < r1.rankedGamesWon)
	                            return -1;
	                        if (r2.rankedGamesWon > r1.rankedGamesWon)
	                            return 1;
	                    }
	                    else
	                    {
	                        //Favor a rank with actual data because it's more relevant to actual gameplay, 
	                        return -1;
	                    }
	                }
	                else if (r2.rankedGamesWon.HasValue)
	                {
	                    //Favor a rank with actual data because it's more relevant to actual gameplay, 
	                    return 1;
	                }
	                return 0;
				});
			}
			//Show page.
			OnPageLoaded();
		}
		else
		{
			string errorMessage = (string)notificationData["error"];
			errorMessage = "Could not load Rankings: " + errorMessage;
			OnPageFailed(errorMessage);
		}
	}

	private void OnRankSelected(Dictionary<string, object> notificationData) 
	{
		SelectRank((Rank)notificationData["rank"] );
	}
	
	private void OnViewRank(Dictionary<string, object> notificationData) 
	{
		_listContent.FindChild("RankingStats").gameObject.SetActive(true);
		_listContent.FindChild("List").gameObject.SetActive(false);
		_listContent.FindChild("Header").gameObject.SetActive(false);
		_pagination.gameObject.SetActive(false);
	}
	private void OnBackFromRankingStats(Dictionary<string, object> notificationData) 
	{
		_listContent.FindChild("RankingStats").gameObject.SetActive(false);
		_listContent.FindChild("List").gameObject.SetActive(true);
		_listContent.FindChild("Header").gameObject.SetActive(true);
		_pagination.gameObject.SetActive(true);
	}
	
	private void SelectRank(Rank rank)
	{
		_instructions.gameObject.SetActive(false);
		_selectedRank.gameObject.SetActive(true);
		
		Dictionary<string,object> notificationData = new Dictionary<string, object>();
		notificationData.Add("userId", rank.userId);
		notificationData.Add("username", rank.username);
		
		//Notify PlayerStatsController to load stats
		CogNotificationController.Instance.SendNotification("cogViewRankingRequest", notificationData);
		//Load the player profile now in case we want to use it for something
		CogPlayerController.RequestPlayerProfile(rank.userId);

	}
	
	protected override void OnDestroy()
	{
		//Remove listeners when exiting the rankings tab.
		base.OnDestroy();
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogRankingsRetrieved", OnRankingsReceived);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "RANK_SELECTED", OnRankSelected);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "ViewRank", OnViewRank);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "BackFromRankingStats", OnBackFromRankingStats);
	}
	
}
