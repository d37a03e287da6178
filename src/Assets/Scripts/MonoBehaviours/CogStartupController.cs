using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class CogStartupController : CogMonoBehaviour
{

    private static CogStartupController instance;

    protected override void Awake()
    {
        instance = this;
        DontDestroyOnLoad(this);

        bool showPrefabWarnings = true;
        bool showBenchmarkResult = true;
        HOTween.Init(false, showPrefabWarnings, showBenchmarkResult);

        HOTween.defEaseType = EaseType.EaseOutQuad;

        base.Awake();
    }

    protected override void Start()
    {
        CogEventController.Instance.StartTimedEvent("GamePlay.Session.Time");

        base.Start();
    }

    //this code is here to help us keep the UI focused in unity editor and web
    void OnGUI()
    {

        string dummyControlName = gameObject.GetHashCode().ToString();

        //configure a GUI element to prevent interface from selecting the first element that pops up when we switch menus
        GUI.SetNextControlName(dummyControlName);
        Rect elementRect = new Rect(0, 0, 0, 0);
        GUI.TextField(elementRect, string.Empty, 0);
    }

    protected override void OnApplicationQuit()
    {
        CogEventController.Instance.StopTimedEvent("GamePlay.Session.Time", null, null, null, null);

        if (CogPlayerController.Instance != null)
        {
            CogPlayerController.Instance.EndSession();
        }

        base.OnApplicationQuit();
    }

    public IEnumerator DelayedQuit()
    {
        Application.LoadLevel("Closing");
        yield return new WaitForSeconds(1.0f);
        Application.Quit();
    }

    //STATIC
    public static CogStartupController Instance { get { return instance; } }
}
