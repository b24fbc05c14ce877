/*
 * Stores the game version in an asset; it defaults to VersionController.VERSION.
 */
using UnityEngine;

public class PropertiesData : ScriptableObject
{
    public string GAME_VERSION = VersionController.VERSION;
}
