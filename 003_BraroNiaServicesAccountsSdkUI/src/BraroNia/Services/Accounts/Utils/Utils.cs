using System;
using System.Collections.Concurrent;
using UnityEngine;

namespace BraroNia.Services.Accounts.Utils
{
    public static class TransformExtensions
    {
        public static T GetOrAddComponent<T>(this Transform transform) where T : Component, new()
        {
            return transform.GetComponent<T>() ?? transform.gameObject.AddComponent<T>();
        }
    }

    /// <summary>
    /// Keeps, for each tag, the time until which an action stays frozen.
    /// </summary>
    public static class FrequentCheckUtil
    {
        private static readonly ConcurrentDictionary<string, DateTime> UnFreezeTimes = new ConcurrentDictionary<string, DateTime>();

        public static void Freeze(string tag, float seconds)
        {
            UnFreezeTimes[tag] = DateTime.Now.AddSeconds(seconds);
        }

        /// <summary>
        /// Whether the tag has been frozen, and the time it thaws.
        /// </summary>
        public static (bool, DateTime) GetUnFreezeTime(string tag)
        {
            return (UnFreezeTimes.TryGetValue(tag, out var time), time);
        }
    }
}
