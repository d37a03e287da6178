/*
 * Button that loads the scenario named in targetScenario when pressed; a null name does nothing.
 */
using UnityEngine;

public class CogLoadScenarioButton: CogButton
{
    public string targetScenario;

    protected override void OnSelfPressed(CogButton source)
    {
        base.OnSelfPressed(source);
        if (targetScenario != null)
            CogUtil.LoadScenario(targetScenario);
    }
}
