using System;
using System.IO;
using System.Threading.Tasks;
using BraroNia.Arena.V2;
using BraroNia.RPC;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Accounts.Utils.UI;
using BraroNia.Services.Core;
using Newtonsoft.Json;
using UnityEngine;

namespace BraroNia.Services.Accounts.Sdk
{
    /// <summary>
    /// The account calls the screens make, sent to the backend through the core's transport. A failed
    /// call shows the backend's message and returns it.
    /// </summary>
    public static class AccountSdkController
    {
        private const string LoginPath = "accounts/login";
        private const string SendSmsCodePath = "accounts/send-sms-code";
        private const string SendEmailCodePath = "accounts/send-email-code";
        private const string ChangeEmailPath = "accounts/change-email";
        private const string SendCodeTag = "SendSmsCodeTag";
        private const int SendCodeIntervalSeconds = 60;
        private const int TimeoutMS = 10000;

        /// <summary>
        /// Where messages show.
        /// </summary>
        public static Transform ShowLoadingTransformParent { get; set; }

        private static AccountStateManager Accounts => AccountStateManager.Instance;

        public static async Task<(bool, string)> EmailOrPhoneLogin(string account, string password)
        {
            var (user, error) = await Call<AccountUser>(LoginPath, new { account, password });
            if (user == null)
            {
                SdkEvents.LoginResultAction?.Invoke(Result<AccountSuccessResult, Failure<AccountFailResult>>.Err(new Failure<AccountFailResult>(new AccountFailResult(error))));
                return (false, error);
            }

            Accounts.State.User = user;
            Accounts.State.View.LastLoginAccount = account;
            Accounts.Core.Cache.LastLoginSuccessAccount = account;
            Accounts.Core.Cache.LastLoginSuccessPassword = password;
            Accounts.Core.Cache.Save();
            SdkEvents.LoginResultAction?.Invoke(Result<AccountSuccessResult, Failure<AccountFailResult>>.Ok(new AccountSuccessResult(user)));
            return (true, string.Empty);
        }

        /// <summary>
        /// Signs in with the account and password of the last successful login.
        /// </summary>
        public static Task<(bool, string)> DefaultLogin()
        {
            return EmailOrPhoneLogin(Accounts.Core.Cache.LastLoginSuccessAccount, Accounts.Core.Cache.LastLoginSuccessPassword);
        }

        public static Task<(bool, string)> SendSmsCode(string phone)
        {
            return SendCode(SendSmsCodePath, new { phone });
        }

        public static Task<(bool, string)> SendEmailCode(string email)
        {
            return SendCode(SendEmailCodePath, new { email });
        }

        /// <summary>
        /// Changes the signed-in user's email, checked by the backend with the password and the code
        /// sent to the new email.
        /// </summary>
        public static async Task<(bool, string)> EmailChangeAccount(string email, string password, string code)
        {
            var user = Accounts.State.User;
            var (changed, error) = await Call<AccountUser>(ChangeEmailPath, new { token = user?.LegacyGateway?.Token, email, password, code });
            if (changed == null)
            {
                return (false, error);
            }

            user.Email = email;
            return (true, string.Empty);
        }

        /// <summary>
        /// Signs out and forgets the cached password, so the login screen does not sign straight back in.
        /// </summary>
        public static void Logout()
        {
            Accounts.State.User = null;
            Accounts.Core.Cache.LastLoginSuccessPassword = null;
            Accounts.Core.Cache.Save();
            SdkEvents.LogoutAction?.Invoke(true);
        }

        /// <summary>
        /// A sent code freezes sending for a while, and the screens count that time down.
        /// </summary>
        private static async Task<(bool, string)> SendCode(string path, object body)
        {
            var (sent, error) = await Call<object>(path, body);
            if (sent == null)
            {
                return (false, error);
            }

            FrequentCheckUtil.Freeze(SendCodeTag, SendCodeIntervalSeconds);
            CommonUiUtil.WaitSmsTextAction?.Invoke(SendCodeIntervalSeconds);
            return (true, string.Empty);
        }

        private static async Task<(T, string)> Call<T>(string path, object body) where T : class
        {
            try
            {
                var response = await Accounts.Core.Client.Client.Call(path, JsonConvert.SerializeObject(body), TimeoutMS);
                return (JsonConvert.DeserializeObject<T>(await new StreamReader(response).ReadToEndAsync()), null);
            }
            catch (Exception ex)
            {
                var message = ex is RPCHttpRequestException error ? JsonConvert.DeserializeObject<ErrorResponse>(error.Body).Msg : ex.Message;
                CommonUiUtil.ShowMsg<object>(ShowLoadingTransformParent, message, 2);
                return (null, message);
            }
        }
    }
}
