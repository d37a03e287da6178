/*
 * Reuses the OK dialog's behaviour unchanged under its own type and adds no members.
 */
using UnityEngine;
using CogServer;
using CogServerClient;
using CogNetwork;

public class CogTutorialDialog : CogOkDialog
{	
	public CogTutorialDialog()
	{}
}
