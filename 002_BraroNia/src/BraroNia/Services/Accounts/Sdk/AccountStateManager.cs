/*
 * Keeps one process-wide account state. The static Instance carries the service core and the game
 * config, both assigned from outside, plus the signed-in user and view flags. The login-type
 * checks read the config's distro lists. SdkEvents lets login and logout code notify whoever
 * subscribed, and the result classes only wrap a user or a message.
 */
using System;
using System.Threading.Tasks;
using BraroNia.Privacy;
using BraroNia.Services.Core;
using CoreKit.Config;

namespace BraroNia.Services.Accounts.Sdk
{
    /// <summary>
    /// The account state shared by the SDK and its screens.
    /// </summary>
    public class AccountStateManager
    {
        /// <summary>
        /// Built once, when the type is first used; Core and Config stay null until something
        /// assigns them.
        /// </summary>
        public static AccountStateManager Instance { get; } = new AccountStateManager();

        public BraroNiaServiceCore Core { get; set; }

        public GameConfig Config { get; set; }

        public AccountState State { get; } = new AccountState();

        public AccountEvents Events { get; } = new AccountEvents();

        /// <summary>
        /// Signed in means only that User is set, so setting User to null is all this check needs
        /// to report signed out.
        /// </summary>
        public bool HasLoggedIn => State.User != null;

        /// <summary>
        /// Any missing link (no Config, no Distro or no list) makes the chain null, and == true
        /// turns that into false, so every type is refused until a config is set.
        /// </summary>
        public bool AcceptLoginType(UniversalSdkType type) => Config?.Distro?.LoginTypes?.Contains(type) == true;

        public bool AcceptRegisterType(UniversalSdkType type) => Config?.Distro?.RegisterTypes?.Contains(type) == true;

        /// <summary>
        /// True when neither phone nor email login is accepted.
        /// </summary>
        public bool OnlyLoginByOAuth() => !AcceptLoginType(UniversalSdkType.phone) && !AcceptLoginType(UniversalSdkType.email);
    }

    public class AccountState
    {
        /// <summary>
        /// The signed-in user; null when signed out.
        /// </summary>
        public AccountUser User { get; set; }

        public ViewState View { get; } = new ViewState();
    }

    public class ViewState
    {
        public bool Closable { get; set; } = true;

        public string LastLoginAccount { get; set; }
    }

    public class AccountUser
    {
        public long Id { get; set; }

        public string Email { get; set; }

        public LegacyGateway LegacyGateway { get; set; }
    }

    public class LegacyGateway
    {
        public string Host { get; set; }

        public string Token { get; set; }
    }

    public class AccountEvents
    {
        public Task ShowPrivacyPolicy()
        {
            return PrivacyViewManager.Instance.ShowPrivacyPolicy();
        }
    }

    public class AccountSuccessResult
    {
        public AccountSuccessResult(AccountUser user)
        {
            User = user;
        }

        public AccountUser User { get; }
    }

    public class AccountFailResult
    {
        public AccountFailResult(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    /// <summary>
    /// Raised by the login and logout code.
    /// </summary>
    public static class SdkEvents
    {
        /// <summary>
        /// Static delegates stay null until something subscribes with +=, and invoking a null
        /// delegate throws, so raising them needs a null check.
        /// </summary>
        public static Action<IResult<AccountSuccessResult, Failure<AccountFailResult>>> LoginResultAction;

        public static Action<bool> LogoutAction;
    }
}
