/*
 * Prepares a scene at startup: Awake refreshes device state, then Start makes sure one persistence
 * object exists before the initial menu is shown.
 */
using UnityEngine;

public class CogPersistenceLoader : CogMonoBehaviour
{
    public CogPersistenceLoader() { }
    
    protected override void Awake()
    {
        CogCommonController.RefreshDevice();      
    }

	protected override void Start ()
    {
        base.Start();
        CheckForPersistence();
        CogWindowController.Instance.ShowInitialMenu();
    }

    void CheckForPersistence()
    {
        GameObject Persistence = GameObject.Find("Persistence");
        GameObject Persistence_Clone = GameObject.Find("Persistence(Clone)");

        // Instantiate names its copy "Persistence(Clone)", so checking both names keeps a second
        // copy from being made.
        if (Persistence == null && Persistence_Clone == null)
        {
            Object.Instantiate(Resources.Load("Persistence"));
        }
    }
}
