/*
 * Holds the Goal objects received from elsewhere, keyed by goal name, and turns a name into its
 * id. SetGoals merges into the dictionary: a repeated name replaces the earlier goal, and names
 * from earlier calls are never removed. GetIdForGoal returns -1 for unknown names.
 */
using System.Collections.Generic;
using CogNetwork.Shared;
using UnityEngine;

public class CogGoalsController : CogMonoBehaviour
{
    private static CogGoalsController _instance;

    private Dictionary<string, Goal> _goals = new Dictionary<string, Goal>();

    public static CogGoalsController Instance
    {
        get
        {
            return _instance;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        _instance = this;
        DontDestroyOnLoad(this);
    }

    public void SetGoals(List<Goal> goals)
    {
        foreach(var g in goals)
        {
            _goals[g.name] = g;
        }
    }

    public long GetIdForGoal(string key)
    {
        long id = -1;
        if (_goals.ContainsKey(key))
        {
            id = _goals[key].id;
        }
        return id;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Clearing the static reference makes Instance return null once this object is destroyed.
        _instance = null;
    }
}
