using UnityEngine;
using CogNetwork;

public class CogTutorialDialog : CogOkDialog
{	
	public CogTutorialDialog()
	{}
}
