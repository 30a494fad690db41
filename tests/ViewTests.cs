/*
 * Drives the account screens end to end against the shared fixture's fake backend. Views come
 * either from Prefabs or from hand-built GameObject trees whose child paths must match the ones
 * each view looks up. Clicks are raised by invoking onClick directly, and asynchronous outcomes
 * are polled with Until every 50 ms for at most 5 seconds. All tests share the AccountStateManager
 * singleton, its cache, the freeze tags and the accounts config, so every test that signs in or
 * swaps the config logs out or restores the shipped config in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using BraroNia.Services.Accounts.Localize;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.Accounts.Sdk.UI;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Accounts.Utils.UI;
using BraroNia.Services.Core;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    [Collection("sdk")]
    public class ViewTests
    {
        /// <summary>
        /// These are the credentials that the signing-in tests expect to succeed; the
        /// wrong-password test relies on the backend refusing any other password.
        /// </summary>
        private const string Phone = "13800000001";
        private const string Password = "secret123";
        private readonly SdkFixture fixture;

        public ViewTests(SdkFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Every test reads and changes this one shared instance.
        /// </summary>
        private static AccountStateManager Accounts => AccountStateManager.Instance;

        [Fact]
        public async Task LoginScreenSignsInAndTheCloudSaveHoldsTheSessionUntilLogout()
        {
            var view = Prefabs.LoginView();
            view.ShowView();
            // With the core language left at Chinese, the title shows the Chinese login caption.
            Assert.Equal("账号登录", Get<Text>(view.gameObject, "Title/Text").text);
            // The not-see button reveals the password as plain Standard text, and the see button
            // masks it again as Password.
            view.PasswordNotSeeBtn.onClick.Invoke();
            Assert.Equal(InputField.ContentType.Standard, view.PasswordInputField.contentType);
            view.PasswordSeeBtn.onClick.Invoke();
            Assert.Equal(InputField.ContentType.Password, view.PasswordInputField.contentType);

            view.AccountInputField.text = Phone;
            view.PasswordInputField.text = Password;
            view.LoginBtn.onClick.Invoke();
            // Sign-in runs asynchronously, and success shows as the login view hiding itself.
            await Until(() => !view.gameObject.activeSelf);

            var user = Accounts.State.User;
            var cloudSave = fixture.Sdk.CloudSave;
            Assert.Equal(10001, user.Id);
            Assert.StartsWith("http://gateway.staging.example/", user.LegacyGateway.Host);
            // After sign-in, the cloud save holds the gateway host, its token, the user id 10001
            // as a string and the device id.
            Assert.Equal((user.LegacyGateway.Host, user.LegacyGateway.Token, "10001", SystemInfo.deviceUniqueIdentifier),
                (cloudSave.OverrideUrl, cloudSave.Token, cloudSave.Uid, cloudSave.DeviceId));
            // Logout returns all four cloud-save values to their defaults, ends the session and
            // forgets the cached password.
            AccountSdkController.Logout();
            Assert.Equal(default, (cloudSave.OverrideUrl, cloudSave.Token, cloudSave.Uid, cloudSave.DeviceId));
            Assert.False(Accounts.HasLoggedIn);
            Assert.Null(Accounts.Core.Cache.LastLoginSuccessPassword);
        }

        [Fact]
        public async Task WrongPasswordShowsTheBackendsMessageAndTheScreenStaysOpen()
        {
            IResult<AccountSuccessResult, Failure<AccountFailResult>> result = null;
            Action<IResult<AccountSuccessResult, Failure<AccountFailResult>>> onResult = r => result = r;
            // The view stays open on failure, so this static event is the only signal; the handler
            // is detached once a result arrives.
            SdkEvents.LoginResultAction += onResult;
            var view = Prefabs.LoginView();
            view.ShowView();
            view.AccountInputField.text = Phone;
            view.PasswordInputField.text = "wrong";
            view.LoginBtn.onClick.Invoke();
            await Until(() => result != null);
            SdkEvents.LoginResultAction -= onResult;

            Assert.False(result.IsOk());
            Assert.Equal("Wrong account or password", Message());
            Assert.True(view.gameObject.activeSelf);
            Assert.False(Accounts.HasLoggedIn);
        }

        [Fact]
        public async Task LoginScreenPrefillsTheRememberedAccountAndSignsInFromTheCache()
        {
            // Priming the remembered accounts and the last successful credentials makes ShowView
            // prefill the account and sign in by itself from the cache.
            var cache = Accounts.Core.Cache;
            cache.Accounts = new List<string> { Phone, "13800000002" };
            cache.LastLoginSuccessAccount = Phone;
            cache.LastLoginSuccessPassword = Password;
            var view = Prefabs.LoginView();
            view.ShowView();
            try
            {
                Assert.Equal(Phone, view.AccountInputField.text);
                await Until(() => Accounts.HasLoggedIn);
            }
            finally
            {
                // Logout sits in finally so that even a timed-out wait ends the session before
                // later tests run.
                AccountSdkController.Logout();
            }

            // Setting the dropdown's value raises onValueChanged, which copies the chosen account
            // (index 1 here) into the account field.
            Get<Dropdown>(view.gameObject, "AccountLoginContent/AccountContent/AccountDropdown").value = 1;
            Assert.Equal("13800000002", view.AccountInputField.text);
        }

        [Fact]
        public async Task LoginScreenFollowsADistributionWithConsentAndWithoutRegistration()
        {
            // This distribution allows phone login only, asks for privacy consent manually and
            // disables password registration with its own warning.
            fixture.Sdk.AddAccountsIntegration(builder => builder.Config = ConfigManager.From(
                "{\"distro\":{\"loginTypes\":[\"phone\"],\"registerTypes\":[\"phone\"],\"showPrivacyPolicy\":\"Manual\"," +
                "\"grantTypes\":[{\"type\":\"Password\",\"allowRegister\":{\"disabled\":true,\"disabledWarning\":\"Sign-up is closed\"}}]}}"));
            try
            {
                var view = Prefabs.LoginView();
                var root = view.gameObject;
                view.ShowView();
                // Phone-only mode shows the phone icon and the phone placeholder, and it hides the
                // change-password button.
                Assert.True(root.transform.Find("AccountLoginContent/AccountContent/AccountInputField/PhoneOnlyImage").gameObject.activeSelf);
                Assert.Equal("请输入手机号", Get<Text>(root, "AccountLoginContent/AccountContent/AccountInputField/Placeholder").text);
                Assert.False(view.GotoChangePasswordViewBtn.gameObject.activeSelf);
                view.GotoPhoneRegisteViewBtn.onClick.Invoke();
                // The disabledWarning text appears, and the login screen stays open instead of
                // switching to registration.
                Assert.Equal("Sign-up is closed", Message());
                Assert.True(root.activeSelf);

                view.AccountInputField.text = Phone;
                view.PasswordInputField.text = Password;
                view.LoginBtn.onClick.Invoke();
                // A fixed wait is used because the expected outcome is that no sign-in happens
                // without consent.
                await Task.Delay(300);
                Assert.False(Accounts.HasLoggedIn);
                Assert.True(view.PrivacyPolicyToggle.gameObject.activeSelf);
                // Ticking consent through isOn raises the toggle's change event before the second
                // attempt.
                view.PrivacyPolicyToggle.isOn = true;
                view.LoginBtn.onClick.Invoke();
                await Until(() => Accounts.HasLoggedIn);
            }
            finally
            {
                AccountSdkController.Logout();
                fixture.Sdk.AddAccountsIntegration();
            }
        }

        [Fact]
        public async Task LoginScreenButtonsBroadcastTheirScreensAndOpenThePrivacyPolicy()
        {
            var opened = new List<string>();
            // Screen buttons only broadcast EventSystem events, and the change-password event
            // carries the account typed into the field.
            EventSystem.AddListener(NewUIEventEnum.OpenPhoneRegisteView, () => opened.Add("register"));
            EventSystem.AddListener<string>(NewUIEventEnum.OpenChangeAccountPasswordView, account => opened.Add("password " + account));
            EventSystem.AddListener(NewUIEventEnum.CloseLoginView, () => opened.Add("close"));
            var view = Prefabs.LoginView();
            view.ShowView();
            view.AccountInputField.text = Phone;
            view.GotoPhoneRegisteViewBtn.onClick.Invoke();
            Assert.False(view.gameObject.activeSelf);
            view.GotoChangePasswordViewBtn.onClick.Invoke();
            view.ExitBtn.onClick.Invoke();
            Assert.Equal(new[] { "register", "password " + Phone, "close" }, opened);

            var printed = await SdkFixture.Printed(async () =>
            {
                view.ShowPrivacyPolicyButton.onClick.Invoke();
                // Opening the policy gives no completion signal, so the test waits a fixed second.
                await Task.Delay(1000);
            });
            Assert.Contains("OpenURL http://gateway.staging.example/privacy-policy", printed);
        }

        [Fact]
        public async Task ChangeEmailScreenSendsTheCodeToTheNewEmailAndChangesIt()
        {
            // Signs in through the controller so that the change-email screen has a user with an
            // email.
            await AccountSdkController.EmailOrPhoneLogin(Phone, Password);
            try
            {
                var root = new GameObject("ChangeEmailView");
                const string content = "EmailLoginRegisteContent/Content/";
                Prefabs.AddInput(root, content + "EmailInputField");
                Prefabs.AddInput(root, content + "NewEmailInputField");
                Prefabs.Node(root, content + "NewEmailInputField/DiffImage");
                Prefabs.AddInput(root, content + "VerificationCodeContent/VerificationCodeInputField");
                Prefabs.Add<Text>(root, content + "VerificationCodeContent/VerificationCodeInputField/Text");
                CodeButton(root, content + "VerificationCodeContent/SendVerificationCodeBtn");
                Prefabs.AddInput(root, content + "PasswordInputField");
                Prefabs.AddButton(root, content + "ChangeEmailBtn");
                Prefabs.AddButton(root, "Title/ExitBtn");
                Prefabs.Add<Text>(root, "Title/Text");
                // The component is added only after every child it looks up has been created.
                var view = root.AddComponent<ChangeEmailView>();
                view.ShowView();
                Assert.Equal(Accounts.State.User.Email, view.EmailInputField.text);

                // Entering the current email is refused with the same-email warning, and no code
                // is sent.
                view.NewEmailInputField.text = Accounts.State.User.Email;
                view.SendVerificationCodeBtn.onClick.Invoke();
                Assert.Equal("请修改不同的邮箱", Message());
                var newEmail = $"{Guid.NewGuid():N}@example.com";
                view.NewEmailInputField.text = newEmail;
                // A freeze of 0 seconds clears any countdown left on the shared tag so this send
                // is not blocked; a successful send refreezes the tag more than 50 seconds ahead.
                FrequentCheckUtil.Freeze("SendSmsCodeTag", 0);
                view.SendVerificationCodeBtn.onClick.Invoke();
                await Until(() => FrequentCheckUtil.GetUnFreezeTime("SendSmsCodeTag").Item2 > DateTime.Now.AddSeconds(50));

                view.PasswordInputField.text = Password;
                // The fake backend records each code it sent, keyed by address, so the test can
                // type the real code.
                view.VerificationCodeInputField.text = fixture.Backend.Codes[newEmail];
                view.ChangeEmailBtn.onClick.Invoke();
                await Until(() => !root.activeSelf);
                Assert.Equal(newEmail, Accounts.State.User.Email);

                var dataOpened = false;
                EventSystem.AddListener(NewUIEventEnum.OpenAccountDataView, () => dataOpened = true);
                view.ExitBtn.onClick.Invoke();
                Assert.True(dataOpened);
                // OnDestroy is private and is invoked through reflection. Afterwards no
                // WaitSmsTextAction handler may still target this view, and a null delegate counts
                // as an empty list.
                typeof(ChangeEmailView).GetMethod("OnDestroy", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(view, null);
                Assert.DoesNotContain(CommonUiUtil.WaitSmsTextAction?.GetInvocationList() ?? [], handler => handler.Target == view);
            }
            finally
            {
                AccountSdkController.Logout();
            }
        }

        [Fact]
        public async Task CodeScreenResumesTheCountdownOfAFrozenTag()
        {
            // A tag frozen before the view exists makes the new view start disabled, showing its
            // HideSprite, and then resume the countdown. 29s is also accepted because a second may
            // pass before the first check.
            FrequentCheckUtil.Freeze("SendSmsCodeTag", 30);
            var view = VerifyView();
            var send = Get<Button>(view.gameObject, "Content/SmsContent/SendSmsBtn");
            Assert.False(send.interactable);
            Assert.Same(view.HideSprite, send.image.sprite);
            await Until(() => Get<Text>(view.gameObject, "Content/SmsContent/SendSmsBtn/Text").text is "30s" or "29s");
        }

        [Fact]
        public async Task PhoneVerifyScreenSendsTheCodeLimitsInputAndRaisesTheResultOnce()
        {
            // With the last login account set to Phone, entering that same number triggers the
            // different-phone warning.
            Accounts.State.View.LastLoginAccount = Phone;
            var view = VerifyView();
            var root = view.gameObject;
            // The setters chain, and choosing BindPhoneImageGa leaves only that title image
            // active.
            view.SetTitleText("Bind phone").SetGuideText("Enter the new number").SetTitleGa(view.BindPhoneImageGa);
            Assert.Equal("Bind phone", Get<Text>(root, "Title/Text").text);
            Assert.True(root.transform.Find("Content/GuideText").gameObject.activeSelf);
            Assert.Equal(new[] { false, true, false }, new[] { view.ChangePhoneImageGa, view.BindPhoneImageGa, view.SercurityVerifyImageGa }.Select(image => image.activeSelf));

            view.PhoneNumberInputField.text = Phone;
            Get<Button>(root, "Content/SmsContent/SendSmsBtn").onClick.Invoke();
            Assert.Equal("请修改不同的手机号", Message());
            view.PhoneNumberInputField.text = "1390000000123";
            // The phone field keeps only the first 11 digits, so 1390000000123 becomes
            // 13900000001.
            Assert.Equal("13900000001", view.PhoneNumberInputField.text);
            Get<Button>(root, "Content/SmsContent/SendSmsBtn").onClick.Invoke();
            // A send with a new number reaches the backend, which records a code for that number.
            await Until(() => fixture.Backend.Codes.ContainsKey("13900000001"));
            view.SmsInputField.text = "12345678";
            // The code field keeps only 6 digits, so 12345678 becomes 123456.
            Assert.Equal("123456", view.SmsInputField.text);

            view.PasswordInputField.text = "pw";
            var verified = default((bool, string, string, string));
            var afterHide = 0;
            view.VerifyPhoneResult += (clicked, phone, password, code) => verified = (clicked, phone, password, code);
            view.AfterHideView += () => afterHide++;
            Get<Button>(root, "Content/VerifySmsCodeBtn").onClick.Invoke();
            // The verify button raises VerifyPhoneResult with clicked set to true and the
            // shortened phone, the password and the code.
            Assert.Equal((true, "13900000001", "pw", "123456"), verified);
            view.HideView();
            view.HideView();
            // A second HideView on an already hidden view does not raise AfterHideView again, and
            // hiding empties all three input fields.
            Assert.Equal(1, afterHide);
            Assert.Equal("", view.PhoneNumberInputField.text + view.SmsInputField.text + view.PasswordInputField.text);
        }

        [Fact]
        public async Task CloudSaveInfoScreenShowsTheTextForTheModeAndLanguage()
        {
            var view = InfoView();
            // Without OAuth login, the view shows the Chinese sign-in text and hides the row
            // holding the info button; switching language rewrites the text at once.
            Assert.StartsWith("登录账号后", view.DetailText.text);
            Assert.False(view.CloudSaveInfoBtn.transform.parent.gameObject.activeSelf);
            Localization.Instance.ChangeLanguage(ClientLanguage.English);
            try
            {
                Assert.StartsWith("Once you sign in", view.DetailText.text);
            }
            finally
            {
                Localization.Instance.ChangeLanguage(ClientLanguage.Chinese);
            }

            view.scrollRect.verticalNormalizedPosition = 0;
            view.ShowView();
            // ShowView scrolls to the top, since 1 is the top in Unity's normalized vertical
            // position.
            Assert.Equal(1, view.scrollRect.verticalNormalizedPosition);
            view.ExitBtn.onClick.Invoke();
            Assert.False(view.gameObject.activeSelf);

            // A distribution with no loginTypes puts the view in channel-account mode.
            fixture.Sdk.AddAccountsIntegration(builder => builder.Config = ConfigManager.From("{\"distro\":{}}"));
            try
            {
                var oauthView = InfoView();
                Assert.True(oauthView.CloudSaveInfoBtn.transform.parent.gameObject.activeSelf);
                // In that mode the button row is shown and the scroll view's bottom offset is
                // 138.85.
                Assert.Equal(138.85f, oauthView.scrollRect.GetComponent<RectTransform>().offsetMin.y);
                Assert.StartsWith("你正在使用渠道账号", oauthView.DetailText.text);
                Localization.Instance.ChangeLanguage(ClientLanguage.English);
                Localization.Instance.ChangeLanguage(ClientLanguage.Chinese);
                // Switching to English and back restores the channel-account text, not the sign-in
                // text.
                Assert.StartsWith("你正在使用渠道账号", oauthView.DetailText.text);
                var printed = await SdkFixture.Printed(() =>
                {
                    oauthView.CloudSaveInfoBtn.onClick.Invoke();
                    return Task.CompletedTask;
                });
                Assert.Contains("OpenURL " + CloudSaveInfoView.CloudSaveWebUrl, printed);
            }
            finally
            {
                fixture.Sdk.AddAccountsIntegration();
            }
        }

        [Fact]
        public async Task RemovedAccountLeavesTheDropdownWhichReopens()
        {
            Accounts.Core.Cache.Accounts = new List<string> { "a", "b", "c" };
            var root = new GameObject("AccountDropdown");
            var dropdown = root.AddComponent<Dropdown>();
            // Sets up a template item with a remove button, plus runtime items named Item N: text,
            // the way Unity names dropdown items.
            Prefabs.Add<Button>(root, "Template/Viewport/Content/Item/RemoveBtn");
            var accounts = root.AddComponent<AccountDropdown>();
            foreach (var item in new[] { "Item", "Item 0: a", "Item 1: b", "Item 2: c" })
            {
                Prefabs.Node(root, "Dropdown List/Viewport/Content/" + item);
            }

            var remove = Prefabs.Add<Button>(root, "Dropdown List/Viewport/Content/Item 1: b/RemoveBtn");
            Prefabs.Add<DropDownItemRemove>(root, "Dropdown List/Viewport/Content/Item 1: b/RemoveBtn");
            // Clicking remove in the item for b drops b from the options and hides the list.
            remove.onClick.Invoke();

            Assert.Equal(new[] { "a", "c" }, dropdown.options.Select(option => option.text));
            var list = root.transform.Find("Dropdown List").gameObject;
            Assert.False(list.activeSelf);
            // The list reopens a moment later rather than at once.
            await Until(() => list.activeSelf);
            // OnDestroy writes the remaining options back to the cached account list.
            accounts.OnDestroy();
            Assert.Equal(new[] { "a", "c" }, Accounts.Core.Cache.Accounts);
        }

        private static CommonPhoneVerifyView VerifyView()
        {
            var root = new GameObject("CommonPhoneVerifyView");
            Prefabs.Add<Text>(root, "Title/Text");
            Prefabs.AddButton(root, "Title/ExitBtn");
            foreach (var image in new[] { "ChangePhoneImage", "BindPhoneImage", "SercurityVerifyImage" })
            {
                Prefabs.Node(root, "Title/" + image);
            }

            Prefabs.Add<Text>(root, "Content/GuideText");
            Prefabs.Add<Text>(root, "Content/IntervalTextContent/IntervalText");
            CodeButton(root, "Content/SmsContent/SendSmsBtn");
            Prefabs.AddButton(root, "Content/VerifySmsCodeBtn");
            foreach (var input in new[] { "PhoneNumberInputField", "SmsContent/SmsInputField", "PasswordInputField" })
            {
                Prefabs.AddInput(root, "Content/" + input);
            }

            return root.AddComponent<CommonPhoneVerifyView>();
        }

        private static CloudSaveInfoView InfoView()
        {
            var root = new GameObject("CloudSaveInfoView");
            Prefabs.AddButton(root, "Title/ExitBtn");
            Prefabs.Add<Text>(root, "Title/Text");
            Prefabs.AddButton(root, "Content/Btns/CloudSaveInfoBtn");
            Prefabs.Add<Text>(root, "Content/Scroll View/Viewport/Content/Text");
            Prefabs.Add<ScrollRect>(root, "Content/Scroll View");
            return root.AddComponent<CloudSaveInfoView>();
        }

        /// <summary>
        /// A send-code button: its own sprite and the disabled one.
        /// </summary>
        private static void CodeButton(GameObject root, string path)
        {
            // The DisableImage child and the button's own image each get their own new Sprite.
            Prefabs.Add<Image>(root, path + "/DisableImage").sprite = new Sprite();
            Prefabs.Add<Image>(root, path).sprite = new Sprite();
            Prefabs.AddButton(root, path);
        }

        private static T Get<T>(GameObject root, string path)
        {
            return root.transform.Find(path).GetComponent<T>();
        }

        private static string Message()
        {
            // Reads the toast under the controller's loading parent; its Msg text holds the last
            // message shown.
            return Get<Text>(AccountSdkController.ShowLoadingTransformParent.gameObject, "Msg").text;
        }

        private static async Task Until(Func<bool> condition)
        {
            // Polls every 50 ms for up to 5000 ms. The final assertion checks once more, so the
            // test fails if the condition never held.
            for (var waited = 0; !condition() && waited < 5000; waited += 50)
            {
                await Task.Delay(50);
            }

            Assert.True(condition());
        }
    }
}
