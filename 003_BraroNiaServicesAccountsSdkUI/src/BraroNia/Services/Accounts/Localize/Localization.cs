/*
 * Gives the screens' texts in the current language. A JSON table mapping language name to key to
 * text is loaded once per instance. A lookup falls back to the caller's default text, and
 * ChangeLanguage raises OnLocalizeEvent after the switch.
 */
using System;
using System.Collections.Generic;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.Core.Libs;
using Newtonsoft.Json;
using UnityEngine;

namespace BraroNia.Services.Accounts.Localize
{
    public enum ClientLanguage
    {
        Chinese,
        ChineseTraditional,
        English,
    }

    /// <summary>
    /// The screens' texts, shipped as the text asset Localization, in the current language. It starts
    /// in the SDK's language.
    /// </summary>
    public class Localization : Singleton<Localization>
    {
        private readonly Dictionary<string, Dictionary<string, string>> texts =
            JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(Resources.Load<TextAsset>("Localization").text);

        public Localization()
        {
            // With no core the language is null and falls back to English. The SDK's
            // ChineseSimplified is renamed because ClientLanguage has only Chinese.
            var language = AccountStateManager.Instance.Core?.Context.GameLang;
            if (language == nameof(SystemLanguage.ChineseSimplified))
            {
                language = nameof(ClientLanguage.Chinese);
            }

            // Enum.TryParse is case-sensitive and also accepts numbers. So "English" stays
            // English, "english" falls back to English, and "1" becomes ChineseTraditional.
            CurrentLanguage = Enum.TryParse(language, out ClientLanguage known) ? known.ToString() : nameof(ClientLanguage.English);
        }

        public event Action OnLocalizeEvent;

        public string CurrentLanguage { get; private set; }

        public string GetNetLocalization(string key, string defaultText)
        {
            // A missing language table or a missing key both give defaultText.
            return texts.TryGetValue(CurrentLanguage, out var language) && language.TryGetValue(key, out var text) ? text : defaultText;
        }

        public void ChangeLanguage(ClientLanguage language)
        {
            CurrentLanguage = language.ToString();
            OnLocalizeEvent?.Invoke();
        }
    }
}
