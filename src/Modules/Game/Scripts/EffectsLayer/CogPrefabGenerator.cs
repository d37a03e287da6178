/// <summary>
/// On an effect that spawns prefabs: scaleFactor is the size they come out at, scaled with the effect (CogUtil.ScalePrefabGenerators).
/// </summary>
public class CogPrefabGenerator : CogMonoBehaviour
{
    public float scaleFactor = 1f;
}
