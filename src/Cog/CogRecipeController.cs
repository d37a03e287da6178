using System.Collections.Generic;
using CogNetwork;
using CogNetwork.CardCraftingService;
using UnityEngine;

public class CogRecipeController
{
    private static CogRecipeController _instance;

    // Recipe Data
    private bool _recipesRequired = true;
    private Dictionary<long, Recipe> _recipes = new Dictionary<long, Recipe>();
    private Dictionary<long, CogCardInstance> _recipeCards = new Dictionary<long, CogCardInstance>();

    // How many components of each recipe has the player collected?
    private Dictionary<long, List<long>> _recipeComponentsOwned = new Dictionary<long, List<long>>();   // recipe id -> list of owned components
    private Dictionary<long, int> _recipeComponentsTotal = new Dictionary<long, int>(); // recipe id -> total

    public CogRecipeController()
    {

    }

    /// <summary>
    /// Setup registers three listeners when the instance is first created. Reset drops only this
    /// reference, and the old instance stays registered.
    /// </summary>
    public static CogRecipeController Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new CogRecipeController();
                _instance.Setup();
            }

            return _instance;
        }
    }

    public static void Reset()
    {
        _instance = null;
    }

    protected void Setup()
    {
        // This is not a CogSortableMonoBehaviour, so it is stored in the controller's plain
        // responders map and called after all sortable responders.
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNetworkNotifyContentReceived", OnContentReceived);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogFactionCollectionAvailable", OnCollectionReceived);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogRecipesRetrieved", OnRecipesRetrieved);
    }

    public void GetRecipes()
    {
        CogInventoryManager.Instance.ClearOwnedComponents();
        CogInventoryManager.Instance.RequestInventory(CogConstants.CardType.Component);
    }

    private void OnContentReceived(Dictionary<string, object> notificationData)
    {
        // Content that arrives before recipes are loaded is ignored.
        if(!_recipesRequired)
            RefreshRecipes();
    }

    protected void OnCollectionReceived(Dictionary<string, object> notificationData)
    {
        // Recipes are requested only on the first collection notification; later ones only
        // recompute ownership.
        if (_recipesRequired)
        {
            CogNetworkController.Instance.Send(new GetRecipesRequest());
        }
        else
        {
            RefreshRecipes();
        }
    }

    private void OnRecipesRetrieved(Dictionary<string, object> notificationData)
    {
        // The casts throw if "success" or "recipes" is missing or of another type. After the first
        // successful load, any later retrieval is ignored.
        bool success = (bool)notificationData["success"];
        if (!_recipesRequired || !success)
            return;

        _recipesRequired = false;
        _recipes = new Dictionary<long, Recipe>();
        _recipeComponentsOwned = new Dictionary<long, List<long>>();
        _recipeComponentsTotal = new Dictionary<long, int>();

        foreach (Recipe recipe in (List<Recipe>)notificationData["recipes"])
        {
            _recipes[recipe.contentId] = recipe;
        }

        // Gathers, without duplicates, every recipe id lacking card data and every ingredient id
        // lacking component data.
        List<long> recipesNeeded = new List<long>();
        foreach (var recipeEntry in _recipes)
        {
            if (CogDataManager.GetCardData(recipeEntry.Key) == null)
            {
                if (!recipesNeeded.Contains(recipeEntry.Key))
                {
                    recipesNeeded.Add(recipeEntry.Key);
                }
            }

            if (recipeEntry.Value == null)
                continue;

            foreach (RecipeIngredient ri in recipeEntry.Value.ingredients)
            {
                if (ri != null)
                {
                    if (CogDataManager.GetComponentData(ri.contentId) == null)
                    {
                        if (!recipesNeeded.Contains(ri.contentId))
                        {
                            recipesNeeded.Add(ri.contentId);
                        }
                    }
                }
            }
        }

        // With nothing missing, the refresh runs now. Otherwise it runs on the next
        // cogNetworkNotifyContentReceived, because _recipesRequired is false by then.
        if (recipesNeeded.Count == 0)
            OnContentReceived(null);
        else
            CogDataManager.Fetch(recipesNeeded);
    }

    private void RefreshRecipes()
    {
        // Recipes with no card data are left out here and so get no owned or total entry below.
        _recipeCards = new Dictionary<long, CogCardInstance>();
        // Build a dictionary of the recipe results, keyed by recipe id
        // This way we have ahold of all the output card data for each recipe
        foreach (var recipe in _recipes)
        {
            var data = CogDataManager.GetCardData(recipe.Key);
            if (data != null)
            {
                // same the actual card data for this recipe to the data dict
                CogCardInstance card = new CogCardInstance(data.id, -1, CogCardInstance.CardState.InDeck, 0, 1);
                _recipeCards[recipe.Key] = card;
            }
            else
            {
                Debug.LogWarning("No data found for " + recipe.Key);
            }
        }

        // go through the results, and for each, calculate how many of its
        // ingredients are owned, put it into out _recipeComponentsOwned
        foreach (var card in _recipeCards.Values)
        {
            var cardData = card.CardData;

            List<long> componentsOwned = new List<long>();
            // The card's data id is used as the recipe key; if it differs from the key it was
            // built from, this indexer throws.
            foreach (RecipeIngredient ri in _recipes[cardData.id].ingredients)
            {
                // A component counts only when enough of it is held, e.g. quantity 3 with 2 owned
                // does not count.
                if (CogInventoryManager.Instance.GetNumberOwned(ri.contentId) >= ri.quantity)
                {
                    componentsOwned.Add(ri.contentId);
                }
            }
            _recipeComponentsOwned[cardData.id] = componentsOwned;
            // Counts ingredient entries, not quantities: two ingredients of quantity 3 give a
            // total of 2.
            _recipeComponentsTotal[cardData.id] = _recipes[cardData.id].ingredients.Count;
        }

        CogNotificationController.Instance.SendNotification("CogRecipeDetailsAvailable");
    }

    // Returns a list of recipes (as card ids!) that contain the given component
    public List<long> GetRecipesWithComponent(long componentId)
    {
        List<long> recipesWithComponent = new List<long>();
        // Only recipes whose result card data was found are searched.
        foreach (var card in _recipeCards)
        {
            var cardData = card.Value.CardData;

            bool hasComponent = false;
            foreach (RecipeIngredient ri in _recipes[cardData.id].ingredients)
            {
                if (ri.contentId == componentId)
                {
                    hasComponent = true;
                }
            }

            if (hasComponent)
            {
                recipesWithComponent.Add(card.Key);
            }
        }

        return recipesWithComponent;
    }

    // Returns a card id for a recipe that contains the given compoenent, randomly chosen
    public long GetRandomRecipeWithComponent(long componentId)
    {
        List<long> recipeBooks = GetRecipesWithComponent(componentId);
        if (recipeBooks.Count > 0)
        {
            System.Random rand = new System.Random();

            int index = rand.Next(recipeBooks.Count);
            return recipeBooks[index];
        }
        else
        {
            // -1 means no loaded recipe uses the component.
            return -1;
        }
    }

    // Returns the name of the given recipe
    public string RecipeName(long recipeId)
    {
        // Returns null for an unknown recipe id.
        return _recipes.ContainsKey(recipeId) ? _recipes[recipeId].title : null;
    }

    // Returns how many components of the given recipe are owned. The given 'ownedComponentId' is the number to count if the component is owned. This lets us show the recipe progress on a specific component.
    public int RecipeComponentsOwned(long recipeId, long ownedComponentId)
    {
        if (!_recipeComponentsOwned.ContainsKey(recipeId))
            return 0;

        // The count starts at 1 for ownedComponentId and adds every other owned entry, e.g. owned
        // [5, 7] gives 2 for id 5 and 3 for id 9.
        int numOwned = 1;
        foreach (long owned in _recipeComponentsOwned[recipeId])
        {
            if (owned != ownedComponentId)
                numOwned++;
        }

        return numOwned;
    }

    // Returns the total number of components that makes up the given recipe
    public int RecipeComponentsTotal(long recipeId)
    {
        return _recipeComponentsTotal.ContainsKey(recipeId) ? _recipeComponentsTotal[recipeId] : 0;
    }
}
