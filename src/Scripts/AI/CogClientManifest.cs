/*
 * Holds two release numbers, one for the launcher and one for the client.
 */
using UnityEngine;

public class CogClientManifest {
    public int LauncherRelease;
    public int ClientRelease;
}
