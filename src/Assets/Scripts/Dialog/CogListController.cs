/*
 * Base behaviour for a paged list that loads pages on demand. ShowPage checks whether a page was
 * loaded before: if not, PopulatePage shows the loading label and calls RequestPage, which
 * subclasses override to start loading. The subclass then reports back through OnPageLoaded or
 * OnPageFailed. OnPageLoaded records the page and calls ShowPage again, which clears the rows and
 * lets ShowPageHelper build them. "NextPage" and "PrevPage" notifications move between pages,
 * bounded by RowsPerPage and TotalCount.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogListController : CogMonoBehaviour {
	public int RowsPerPage = 10;
	public long TotalCount = 0;
	
	public float StartingYPosition = 300;
	public float YOffsetPerRow = 100;
	
	public string ListContentName = "ListContent";
	
	public GameObject RowPrefab;
	
	/// <summary>
	/// The label's original text key, kept so the loading text can be restored after OnPageFailed
	/// has replaced it with an error message.
	/// </summary>
	protected string _loadingKey;
	
	protected Transform _listContent;
	protected Transform _list;
	protected Transform _pagination;
	
	protected CogTextMesh _loadingLabel;
	
	/// <summary>
	/// Pages already loaded; ShowPage skips the request for these.
	/// </summary>
	protected List<int> _requestedPages;
	
	protected int _page;
	
	protected override void Start () {
		base.Start();
		
		_requestedPages = new List<int>();
		_page = 0;
		
		_listContent = CogTransform.FindChild(ListContentName);
		
		_loadingLabel = _listContent.FindChild("LoadingLabel").GetComponent<CogTextMesh>();
		_loadingKey = _loadingLabel.textKey;
		
		_list = _listContent.FindChild("List");
		
		_pagination = _listContent.FindChild("Pagination");
		
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "NextPage", OnNextPage);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "PrevPage", OnPrevPage);
		
		ShowPage(0);
	}
	
	/// <summary>
	/// Reloads the current page through RequestPage even if it was loaded before.
	/// </summary>
	public void Refresh() {
		PopulatePage(_page);
	}
	
	public virtual void PopulatePage(int page) {	
		ClearList();
		
		_loadingLabel.gameObject.SetActive(true);

        _loadingLabel.SetText(_loadingKey, LocalizationSettings.LanguageFiles.Menus);

        _list.gameObject.SetActive(false);
		_pagination.gameObject.SetActive(false);
		
		RequestPage(page);
		
		// _page is set only after RequestPage returns, and OnPageLoaded adds _page to the loaded
		// pages. The load callback must therefore arrive after PopulatePage has finished.
		_page = page;
	}
	
	/// <summary>
	/// DestroyImmediate is needed here because Destroy is deferred to the end of the frame, so
	/// childCount would never drop and the loop would not end.
	/// </summary>
	protected void ClearList() {
		while (_list.childCount > 0) {
			DestroyImmediate(_list.GetChild(0).gameObject);
		}
	}
	
	protected virtual void ShowPageHelper(int page) {
	}
	
	protected virtual void RequestPage(int page) {
		
	}
	
	protected virtual void ShowPage(int page) {
		if(_requestedPages.Contains(page) == false) {
			PopulatePage(page);
			
			return;
		}
		
		ClearList();

		ShowPageHelper(page);

		_page = page;
		
		_pagination.FindChild("PrevPageButton").GetComponent<CogButton>().SetEnabled(page > 0, false);
		// Next is enabled only when another page starts before TotalCount. With 10 rows per page
		// and TotalCount 25, page 1 gives 20 < 25 (enabled) and page 2 gives 30 < 25 (disabled).
		_pagination.FindChild("NextPageButton").GetComponent<CogButton>().SetEnabled((page+1)*RowsPerPage < TotalCount, false);
	}
	
	protected void OnPageFailed(string error) {
		_loadingLabel.gameObject.SetActive(true);
		_loadingLabel.SetPreParsedText(error);
		
		_list.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Called by subclasses when a requested page has arrived.
	/// </summary>
	protected void OnPageLoaded() {
		_loadingLabel.gameObject.SetActive(false);
		
		_requestedPages.Add(_page);
		
		ShowPage(_page);

        _list.gameObject.SetActive(true);
	}
	
	private void OnNextPage(Dictionary<string, object> notificationData) {
		if((_page+1) * RowsPerPage < TotalCount) {
			ShowPage(_page+1);
		}
	}
	
	private void OnPrevPage(Dictionary<string, object> notificationData) {
		if(_page > 0) {
			ShowPage(_page-1);
		}
	}
	
	/// <summary>
	/// Removes the two listeners registered in Start.
	/// </summary>
	protected override void OnDestroy ()
	{
		base.OnDestroy();
		
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "NextPage", OnNextPage);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "PrevPage", OnPrevPage);
	}
}
