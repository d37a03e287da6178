using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Information and values for the player's key bindings
/// </summary>
public class CogKeyBindingsController
{
    #region Singleton implementation
    private static CogKeyBindingsController instance;
    private static System.Object lockObject = new System.Object();

	Dictionary<string,KeyCode> bindings = new Dictionary<string,KeyCode>();

    private CogKeyBindingsController()
    {
		// Escape starts bound to cogCancelKey, so other actions cannot take it until that is
		// rebound.
		SetDefaults();
    }

    public static CogKeyBindingsController Instance
    {
        get
        {
            if (instance == null)
            {
                lock (lockObject)
                {
                    instance = new CogKeyBindingsController();
                }
            }

            return instance;
        }
    }
	#endregion Singleton implementation

	/*
	 * set all bindings to default values
	 */
	private void SetDefaults()
	{
		
		SetValue("cogCancelKey", KeyCode.Escape);
	}

	/*
	 * will bind action key to the specified value
	 * prevents binding a key to multiple actions
	 */
	public bool SetValue(string bindingName, KeyCode keyboadKey)
	{
		// Accepts a key only if no action holds it, or this action already does; otherwise returns
		// false. The action's previous key is replaced and freed.
		if ( !bindings.ContainsValue(keyboadKey) || (bindings.ContainsKey(bindingName) && bindings[bindingName] == keyboadKey))
		{
			bindings[bindingName] = keyboadKey;
			return true;
		}
		return false;
	}

	public KeyCode GetKey(string name)
	{
		if ( bindings.ContainsKey(name) )
		{
            return bindings[name];
		}
		// Unknown names yield KeyCode.None rather than throwing.
		return KeyCode.None;
	}
}
