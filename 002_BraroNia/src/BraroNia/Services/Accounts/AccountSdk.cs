using System;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.Core;
using CoreKit.Config;

namespace BraroNia.Services.Accounts
{
    public class AccountSdk
    {
        /// <summary>
        /// Hands the core and the config to the account state.
        /// </summary>
        public static AccountSdk Bootstrap(AccountSdkConfig config)
        {
            AccountStateManager.Instance.Core = config.Core;
            AccountStateManager.Instance.Config = config.Config;
            return new AccountSdk();
        }
    }

    public class AccountSdkConfig
    {
        public BraroNiaServiceCore Core { get; set; }

        public GameConfig Config { get; set; }
    }

    public class AccountSdkConfigBuilder
    {
        /// <summary>
        /// The config the accounts get; the build action may change it or replace it.
        /// </summary>
        public GameConfig Config { get; set; }

        public static GameConfig Build(GameConfig config, Action<AccountSdkConfigBuilder> buildOptions)
        {
            var builder = new AccountSdkConfigBuilder { Config = config };
            buildOptions?.Invoke(builder);
            return builder.Config;
        }
    }
}
