using System;
using System.Collections.Generic;
using BraroNia.Services.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace CoreKit.Config
{
    public class GameConfig
    {
        public Distro Distro { get; set; }
    }

    /// <summary>
    /// What this distribution of the game offers its players.
    /// </summary>
    public class Distro
    {
        public Profiles Profiles { get; set; }

        public PrivacyPolicyKind ShowPrivacyPolicy { get; set; }

        public List<GrantType> GrantTypes { get; set; }

        public List<UniversalSdkType> LoginTypes { get; set; }

        public List<UniversalSdkType> RegisterTypes { get; set; }
    }

    public class Profiles
    {
        public PasswordProfile Password { get; set; }
    }

    public class PasswordProfile
    {
        public EditableKind Editable { get; set; }
    }

    public enum EditableKind
    {
        ReadOnly,
        AllowModify,
    }

    /// <summary>
    /// AutoShow shows the policy by itself; otherwise the player must tick consent before signing in.
    /// </summary>
    public enum PrivacyPolicyKind
    {
        Manual,
        AutoShow,
    }

    public enum UniversalSdkType
    {
        phone,
        email,
    }

    [JsonConverter(typeof(GrantTypeConverter))]
    public class GrantType
    {
        public string Type { get; set; }
    }

    public class PasswordAuthGrantType : GrantType
    {
        public AllowRegister AllowRegister { get; set; } = new AllowRegister();
    }

    public class AllowRegister
    {
        public bool Disabled { get; set; }

        public string DisabledWarning { get; set; }
    }

    /// <summary>
    /// Reads a grant type as the class its "type" names.
    /// </summary>
    public class GrantTypeConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType) => objectType == typeof(GrantType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var json = JObject.Load(reader);
            var grantType = (string)json["type"] == "Password" ? new PasswordAuthGrantType() : new GrantType();
            serializer.Populate(json.CreateReader(), grantType);
            return grantType;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }

    public static class SdkConfigManager
    {
        private static GameConfig config;

        /// <summary>
        /// The config shipped with the game as the text asset BraroNiaSdkConfig.
        /// </summary>
        public static GameConfig gameConfig => config ??= ConfigManager.From(Resources.Load<TextAsset>("BraroNiaSdkConfig").text);
    }
}
