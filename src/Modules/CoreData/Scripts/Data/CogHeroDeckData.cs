/*
 * Unity asset that stores a hero and its cards as strings, both hidden from the inspector.
 */
using System;
using UnityEngine;

[Serializable]
public class CogHeroDeckData : ScriptableObject
{
    [HideInInspector]
    public string hero;

    [HideInInspector]
    public string[] cards;
}
