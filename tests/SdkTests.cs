/*
 * Checks the SDK service through one shared fixture that holds a started SDK and a fake backend.
 * The checks cover the arena JSON contracts, the single bootstrap, the accounts integration's
 * config, the shared HTTP client, context headers, JSON converters and cloud-save values. Every
 * later test in the sdk collection sees the same SDK instance, so tests that replace shared state,
 * such as the accounts config or the core language, restore it before returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BraroNia.Arena.V2;
using BraroNia.RPC;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.Core;
using CoreKit.Config;
using Generated.LanreVio;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The sdk collection runs its classes one after another and hands them the same SdkFixture
    /// instance, which ViewTests also uses.
    /// </summary>
    [Collection("sdk")]
    public class SdkTests
    {
        private readonly SdkFixture fixture;

        public SdkTests(SdkFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void ArenaContractReadsAndWritesTheApiJsonAndEnforcesRequiredMembers()
        {
            var arena = JsonConvert.DeserializeObject<JoinableArena>(
                "{\"roomId\":\"r1\",\"payload\":{\"capacity\":4,\"shura\":2,\"shuraRange\":{\"gte\":1,\"has\":[3]}}}");
            Assert.Equal("r1", arena.RoomId);
            Assert.Equal(4, arena.Payload.Capacity);
            Assert.Equal(new[] { 3 }, arena.Payload.ShuraRange.Has);
            // Unset members are still written, as mode 0 shows, and a whole-number float is
            // written with a decimal, as lat 2.0 shows.
            Assert.Equal("{\"shura\":5,\"mode\":0,\"location\":{\"lng\":1.5,\"lat\":2.0},\"capacities\":[2]}",
                JsonConvert.SerializeObject(new MatchArenaArgs { Shura = 5, Location = new Location { Lng = 1.5f, Lat = 2 }, Capacities = { 2 } }));

            // A shuraRange object with none of its members, or a null error code, fails
            // deserialization instead of falling back to defaults.
            Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<ArenaInfo>("{\"shura\":2,\"shuraRange\":{}}"));
            Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<ErrorResponse>("{\"error\":null}"));

            var error = new ApiException<ErrorResponse>("Failed", 409, new string('x', 600), null, new ErrorResponse { Error = 3 }, null);
            Assert.Contains("Status: 409", error.Message);
            // The 600-character body is appended after a newline and cut to 512 characters.
            Assert.EndsWith("\n" + new string('x', 512), error.Message);
            Assert.Equal(3, error.Result.Error);
        }

        [Fact]
        public async Task StartSharesOneServiceAndOnlyTheFirstBootstrapCounts()
        {
            Assert.NotNull(fixture.GetSdkBeforeStart);
            Assert.IsType<JsonSerializationException>(fixture.FailedStart);
            Assert.Same(fixture.Sdk, BraroNiaService.GetSdk());
            // A second Bootstrap returns the existing SDK and ignores its config and language, so
            // GameLang stays ChineseSimplified rather than English.
            Assert.Same(fixture.Sdk, await BraroNiaService.Bootstrap("{}", SystemLanguage.English));
            Assert.Equal("ChineseSimplified", fixture.Sdk.Core.Context.GameLang);
            Assert.NotNull(fixture.Sdk.Core.Cache);
        }

        [Fact]
        public void AccountsIntegrationHandsTheShippedOrBuiltConfigToTheAccountState()
        {
            var accounts = AccountStateManager.Instance;
            Assert.Same(fixture.Sdk.Core, accounts.Core);
            Assert.Same(SdkConfigManager.gameConfig, accounts.Config);
            var passwordGrant = Assert.IsType<PasswordAuthGrantType>(accounts.Config.Distro.GrantTypes.Single());
            Assert.False(passwordGrant.AllowRegister.Disabled);
            Assert.True(accounts.AcceptLoginType(UniversalSdkType.email));

            var built = ConfigManager.From("{\"distro\":{\"loginTypes\":[]}}");
            // A config with no login types replaces the shipped one, which leaves OAuth as the
            // only login path.
            fixture.Sdk.AddAccountsIntegration(builder => builder.Config = built);
            try
            {
                Assert.Same(built, accounts.Config);
                Assert.True(accounts.OnlyLoginByOAuth());
            }
            finally
            {
                // Calling it again without a builder puts the shipped config back for later tests.
                fixture.Sdk.AddAccountsIntegration();
            }
        }

        [Fact]
        public async Task IntegrationsShareTheSdkClientAndThePrivacyPolicyOpensTheBackendsAddress()
        {
            // Payment, mail, arena and agreement all reuse the core RPC client's HttpClient rather
            // than each owning one.
            var client = fixture.Sdk.Core.Client.Client.AsHttpClient();
            Assert.Same(client, fixture.Sdk.Payment.HttpClient);
            Assert.Same(client, fixture.Sdk.Mail.HttpClient);
            Assert.Same(client, fixture.Sdk.Arena.HttpClient);
            Assert.Same(client, fixture.Sdk.Agreement.HttpClient);

            var printed = await SdkFixture.Printed(() => AccountStateManager.Instance.Events.ShowPrivacyPolicy());
            Assert.Contains("OpenURL http://gateway.staging.example/privacy-policy", printed);
        }

        [Fact]
        public void SwitchCoreLanguageChangesTheCoreLanguage()
        {
            fixture.Sdk.SwitchCoreLanguage(SystemLanguage.English);
            Assert.Equal("English", fixture.Sdk.Core.Context.GameLang);
            // Restores the fixture's language so that later tests read Chinese text.
            fixture.Sdk.SwitchCoreLanguage(SystemLanguage.ChineseSimplified);
        }

        [Fact]
        public async Task ContextHeadersReachTheBackendAndARepeatedKeyReplacesItsValue()
        {
            fixture.Sdk.AddContext("X-Channel", "first");
            // The second value for a key replaces the first. Any backend request, here the
            // privacy-policy fetch, then carries the context headers together with X-Game-Lang.
            fixture.Sdk.AddContext("X-Channel", "second");
            await fixture.Sdk.Agreement.GetPrivacyPolicyUrl();
            Assert.Equal("second", fixture.Backend.LastHeaders["X-Channel"]);
            Assert.Equal("ChineseSimplified", fixture.Backend.LastHeaders["X-Game-Lang"]);
        }

        [Fact]
        public void EssentialConvertersWriteLongsAsStringsAndReadNumericKeyedDictionaries()
        {
            var settings = new JsonSerializerSettings();
            BraroNiaService.AddEssentialConverters(settings);
            // Longs are written as JSON strings and long keys as their digits, so 12345678901234
            // becomes "12345678901234".
            Assert.Equal("{\"3\":\"12345678901234\"}", JsonConvert.SerializeObject(new Dictionary<long, long> { [3] = 12345678901234 }, settings));
            // Reading accepts a value given either as a number or as a string, and also a negative
            // key: "-4":"5" becomes [-4] = 5.
            var read = JsonConvert.DeserializeObject<Dictionary<int, long>>("{\"3\":12345678901234,\"-4\":\"5\"}", settings);
            Assert.Equal(new Dictionary<int, long> { [3] = 12345678901234, [-4] = 5 }, read);
        }

        [Fact]
        public void CloudSaveGetsTheChannelOfThePackageAndTheGameVersion()
        {
            Assert.Equal("HuaWei", fixture.Sdk.CloudSave.ChannelName);
            Assert.Equal("2.3.4", fixture.Sdk.CloudSave.GameVersion);
        }
    }
}
