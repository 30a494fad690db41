/*
 * Holds the settings that other features are built with. Payment and Mail only carry the
 * HttpClient, and Payment also carries a loading-screen flag fixed at construction.
 * CloudSaveClient keeps a base URL and the service core for its whole life. Its channel, version
 * and login values are set one by one through setters, and ClearState empties the login part.
 */
using System.Net.Http;
using BraroNia.Services.Core;

namespace BraroNia.Services.Accounts.Features
{
    public class Payment
    {
        public Payment(HttpClient httpClient, bool disableLoadingScreen)
        {
            HttpClient = httpClient;
            DisableLoadingScreen = disableLoadingScreen;
        }

        public HttpClient HttpClient { get; }

        public bool DisableLoadingScreen { get; }
    }

    public class Mail
    {
        public Mail(HttpClient httpClient)
        {
            HttpClient = httpClient;
        }

        public HttpClient HttpClient { get; }
    }

    /// <summary>
    /// Holds what the cloud save needs: the channel and game version, and what a login hands on.
    /// </summary>
    public class CloudSaveClient
    {
        public CloudSaveClient(string baseUrl, BraroNiaServiceCore core)
        {
            BaseUrl = baseUrl;
            Core = core;
        }

        public string BaseUrl { get; }

        public BraroNiaServiceCore Core { get; }

        /// <summary>
        /// Every settable value stays null until its setter is called, and the setters store any
        /// value, null or empty included, without checks.
        /// </summary>
        public string ChannelName { get; private set; }

        public string GameVersion { get; private set; }

        public string OverrideUrl { get; private set; }

        public string Token { get; private set; }

        public string Uid { get; private set; }

        public string DeviceId { get; private set; }

        public void SetChannelName(string channelName) => ChannelName = channelName;

        public void SetGameVersion(string gameVersion) => GameVersion = gameVersion;

        public void SetOverrideUrl(string overrideUrl) => OverrideUrl = overrideUrl;

        public void SetToken(string token) => Token = token;

        public void SetUid(string uid) => Uid = uid;

        public void SetDeviceId(string deviceId) => DeviceId = deviceId;

        /// <summary>
        /// Drops what a login set.
        /// </summary>
        public void ClearState()
        {
            // ChannelName and GameVersion are left alone here, so they outlive a cleared login and
            // need not be set again.
            OverrideUrl = null;
            Token = null;
            Uid = null;
            DeviceId = null;
        }
    }
}
