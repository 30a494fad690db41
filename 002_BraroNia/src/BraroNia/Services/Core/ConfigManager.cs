/*
 * Turns config JSON into a GameConfig with Json.NET, and gives the engine's device identifier as
 * the unique id.
 */
using CoreKit.Config;
using Newtonsoft.Json;
using UnityEngine;

namespace BraroNia.Services.Core
{
    public static class ConfigManager
    {
        public static GameConfig From(string json)
        {
            return JsonConvert.DeserializeObject<GameConfig>(json);
        }
    }

    public static class NativeAdapter
    {
        public static string GetUniqueId()
        {
            return SystemInfo.deviceUniqueIdentifier;
        }
    }
}
