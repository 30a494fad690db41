/*
 * Singleton gives each T one instance, built on first access to Instance; LogHelper sends messages
 * to the engine's error log.
 */
using System;
using UnityEngine;

namespace BraroNia.Services.Core.Libs
{
    public class Singleton<T> where T : class, new()
    {
        private static readonly Lazy<T> instance = new Lazy<T>(() => new T());

        public static T Instance => instance.Value;
    }

    public class LogHelper
    {
        public void LogError(string message)
        {
            Debug.LogError(message);
        }
    }
}
