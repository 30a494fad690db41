/*
 * Drives the account-and-password login panel. InitView finds every child control by a fixed
 * hierarchy path and wires the handlers and localized texts once. It also picks the account icon
 * and placeholder from the accepted login and register types. ShowView resets consent, shows or
 * hides the change-password button from configured editability, fills an empty account from the
 * dropdown, and starts a default login when nobody is logged in but a cached account and password
 * both exist. ClickLoginBtn blocks login until consent is ticked, unless the policy is AutoShow,
 * and shakes the panel instead. HideView clears the password and masks it again.
 */
using BraroNia.Services.Accounts.Localize;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Accounts.Utils.UI;
using BraroNia.Services.Core.Libs;
using CoreKit.Config;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BraroNia.Services.Accounts.Sdk.UI
{
    public class AccountLoginView : BaseUIView
    {
        public InputField AccountInputField;
        public InputField PasswordInputField;
        public Button LoginBtn;
        public Button GotoPhoneRegisteViewBtn;
        public Button GotoChangePasswordViewBtn;
        public Button ExitBtn;
        public Button PasswordSeeBtn;
        public Button PasswordNotSeeBtn;
        Image PhoneLoginSprite;
        Image PhoneOrEmailLoginSprite;
        /// <summary>
        /// Keeps the account field in step with remembered accounts: a picked entry is written into
        /// AccountInputField by the handler set in InitView.
        /// </summary>
        AccountDropdown accountDropdown;

        public Toggle PrivacyPolicyToggle;
        public Button ShowPrivacyPolicyButton;
        public Transform content;
        /// <summary>
        /// True while TwinkleRedStroke runs, so a second press during the animation returns at once
        /// instead of starting an overlapping shake.
        /// </summary>
        bool bShake;

        public override void InitView()
        {
            // Each Find uses a fixed child name or path. A missing child returns null and the
            // following GetComponent call throws, so the prefab hierarchy must match these paths.
            content = transform.Find("AccountLoginContent");
            Transform accountContent = content.Find("AccountContent");
            AccountInputField = accountContent.Find("AccountInputField").GetComponent<InputField>();
            accountDropdown = accountContent.Find("AccountDropdown").GetOrAddComponent<AccountDropdown>();
            // Choosing a dropdown entry copies its text into the account field. The dropdown is
            // also handed the field itself as TargetInputField.
            accountDropdown.OnValueChange += accountStr => AccountInputField.text = accountStr;
            accountDropdown.TargetInputField = AccountInputField;

            Transform passwordContent = content.Find("PasswordContent");
            PasswordInputField = passwordContent.Find("PasswordInputField").GetComponent<InputField>();

            LoginBtn = content.Find("LoginBtn").GetComponent<Button>();

            Transform sundryContent = content.Find("SundryContent");
            GotoPhoneRegisteViewBtn = sundryContent.Find("GotoPhoneRegisteViewBtn").GetComponent<Button>();
            GotoChangePasswordViewBtn = sundryContent.Find("GotoChangePasswordViewBtn").GetComponent<Button>();

            ExitBtn = transform.Find("Title/ExitBtn").GetComponent<Button>();

            PhoneOrEmailLoginSprite = AccountInputField.transform.Find("Image").GetComponent<Image>();
            PhoneLoginSprite = AccountInputField.transform.Find("PhoneOnlyImage").GetComponent<Image>();

            // A non-closable state hides the exit button, so the panel cannot be dismissed from
            // here.
            if (!AccountStateManager.Instance.State.View.Closable)
            {
                ExitBtn.gameObject.SetActive(false);
            }

            // Without email login only the phone icon is shown; otherwise only the phone-or-email
            // icon is shown.
            if (!AccountStateManager.Instance.AcceptLoginType(UniversalSdkType.email))
            {
                PhoneLoginSprite.gameObject.SetActive(true);
                PhoneOrEmailLoginSprite.gameObject.SetActive(false);
            }
            else
            {
                PhoneLoginSprite.gameObject.SetActive(false);
                PhoneOrEmailLoginSprite.gameObject.SetActive(true);
            }


            PasswordSeeBtn = passwordContent.transform.Find("PasswordSeeBtn").GetComponent<Button>();
            PasswordNotSeeBtn = passwordContent.transform.Find("PasswordNotSeeBtn").GetComponent<Button>();

            PrivacyPolicyToggle = content.Find("PrivacyTog").GetComponent<Toggle>();
            ShowPrivacyPolicyButton = PrivacyPolicyToggle.transform.Find("Button").GetComponent<Button>();

            ShowPrivacyPolicyButton.onClick.AddListener(() =>
            {
                AccountStateManager.Instance.Events.ShowPrivacyPolicy();
            });

            // Ticking consent hides the red outline. Unticking does not show it again here; only
            // the end of TwinkleRedStroke sets it from the toggle state.
            PrivacyPolicyToggle.onValueChanged.AddListener(
                on =>
                {
                    if (on)
                    {
                        content.Find("PrivacyTog/Background_Red")?.gameObject.SetActive(false);
                    }
                }
            );
            LoginBtn.onClick.AddListener(ClickLoginBtn);
            GotoPhoneRegisteViewBtn.onClick.AddListener(ClickGotoPhoneRegisteViewBtn);
            GotoChangePasswordViewBtn.onClick.AddListener(ClickGotoChangePasswordViewBtn);
            ExitBtn.onClick.AddListener(ClickExitBtn);
            PasswordSeeBtn.onClick.AddListener(ClickPasswordSeeBtn);
            PasswordNotSeeBtn.onClick.AddListener(ClickPasswordNotSeeBtn);

            CloudSaveUiUtil.AddLocalize(transform.Find("Title/Text").GetComponent<Text>(), "cloudsave/account_login");
            // The placeholder follows the accepted register types. Phone and email give the
            // combined hint, and phone or email alone gives that one's hint. With neither, no
            // placeholder localizer is added.
            if (AccountStateManager.Instance.AcceptRegisterType(UniversalSdkType.phone) && AccountStateManager.Instance.AcceptRegisterType(UniversalSdkType.email))
            {
                CloudSaveUiUtil.AddLocalize(AccountInputField.transform.Find("Placeholder").GetComponent<Text>(), "cloudsave/cell_number_or_email");
            }
            else if (AccountStateManager.Instance.AcceptRegisterType(UniversalSdkType.phone) && !AccountStateManager.Instance.AcceptRegisterType(UniversalSdkType.email))
            {
                CloudSaveUiUtil.AddLocalize(AccountInputField.transform.Find("Placeholder").GetComponent<Text>(), "cloudsave/cell_number");
            }
            else if (!AccountStateManager.Instance.AcceptRegisterType(UniversalSdkType.phone) && AccountStateManager.Instance.AcceptRegisterType(UniversalSdkType.email))
            {
                CloudSaveUiUtil.AddLocalize(AccountInputField.transform.Find("Placeholder").GetComponent<Text>(), "cloudsave/email");
            }
            CloudSaveUiUtil.AddLocalize(PasswordInputField.transform.Find("Placeholder").GetComponent<Text>(), "cloudsave/enter_password");
            CloudSaveUiUtil.AddLocalize(LoginBtn.transform.Find("Text").GetComponent<Text>(), "cloudsave/login");
            CloudSaveUiUtil.AddLocalize(GotoPhoneRegisteViewBtn.transform.Find("Text").GetComponent<Text>(), "cloudsave/cell_number_fast_registe");
            CloudSaveUiUtil.AddLocalize(GotoChangePasswordViewBtn.transform.Find("Text").GetComponent<Text>(), "cloudsave/forget_password");
            base.InitView();
        }

        public void OnDestroy()
        {
            // The dropdown's OnDestroy is called by hand only when it is not active and enabled.
            if (!accountDropdown.isActiveAndEnabled)
            {
                accountDropdown.OnDestroy();
            }
        }
        public override void ShowView(params object[] objects)
        {
            base.ShowView(objects);
            // SetAllDirty makes both text graphics rebuild when the panel is shown.
            AccountInputField.textComponent?.SetAllDirty();
            PasswordInputField.textComponent?.SetAllDirty();
            // Every level is reached through null-conditional access, so a missing Config, Distro
            // or Profiles compares as false and hides the button.
            GotoChangePasswordViewBtn.gameObject.SetActive(AccountStateManager.Instance.Config?.Distro?.Profiles?.Password.Editable == EditableKind.AllowModify);
            Debug.Log($"set GotoChangePasswordViewBtn status: {AccountStateManager.Instance.Config?.Distro?.Profiles?.Password.Editable == EditableKind.AllowModify}");
            // The consent toggle shows only when login waits for consent, that is unless the
            // privacy policy is AutoShow.
            PrivacyPolicyToggle.gameObject.SetActive(AccountStateManager.Instance.Config.Distro.ShowPrivacyPolicy != PrivacyPolicyKind.AutoShow);
            
            // With OAuth-only login and no logged-in user, the panel hides right after showing.
            // The method does not return, so the steps below still run.
            if (AccountStateManager.Instance.OnlyLoginByOAuth() && !AccountStateManager.Instance.HasLoggedIn)
            {
                base.HideView();
            }

            // An empty account field asks the dropdown for its first value; a field that already
            // has text is kept.
            if (string.IsNullOrEmpty(AccountInputField.text))
            {
                accountDropdown.InvokeFirstValue();
            }

            // Consent is cleared on every show, so it must be ticked again each time. bShake is
            // reset too, so a shake cut short while hidden cannot block later ones.
            PrivacyPolicyToggle.isOn = false;
            bShake = false;

            // Default login needs no logged-in user and both a cached account and a cached
            // password; if either is null or empty, it is skipped.
            if (!AccountStateManager.Instance.HasLoggedIn
                && (
                    !string.IsNullOrEmpty(AccountStateManager.Instance.Core.Cache.LastLoginSuccessAccount)
                    && !string.IsNullOrEmpty(AccountStateManager.Instance.Core.Cache.LastLoginSuccessPassword)
                    )
                )
            {
                AccountSdkController.DefaultLogin();
            }
        }

        public void AddUsedAccounts(string account)
        {
            accountDropdown.AddAccounts(account);
        }

        public override void HideView(params object[] objects)
        {
            base.HideView(objects);
            PasswordInputField.text = string.Empty;
            ClickPasswordSeeBtn();
        }

        public void SetAccount(string account)
        {
            AccountInputField.text = account;
        }

        /// <summary>
        /// Jitters the content by up to 5 units on each axis for six steps of 0.03 s, about 0.18 s.
        /// It then blinks the red outline off and on three times at 0.2 s each, 1.2 s in all, and
        /// finally leaves the outline shown only if consent is still unticked.
        /// </summary>
        IEnumerator TwinkleRedStroke()
        {
            if (bShake)
            {
                yield break;
            }

            bShake = true;
            // The start position is read once and each step offsets from it, so the jitter never
            // drifts; after the loop it is restored exactly.
            Vector2 orgpos = content.GetComponent<RectTransform>().anchoredPosition;
            for (int i = 0; i < 6; i++)
            {
                float xOffset = Random.Range(-5.0f, 5.0f);
                float yOffset = Random.Range(-5.0f, 5.0f);
                content.GetComponent<RectTransform>().anchoredPosition =
                    new Vector2(orgpos.x + xOffset, orgpos.y + yOffset);
                yield return new WaitForSeconds(0.03f);
            }

            content.GetComponent<RectTransform>().anchoredPosition = orgpos;

            for (int i = 0; i < 3; i++)
            {
                content.Find("PrivacyTog/Background_Red")?.gameObject.SetActive(false);
                yield return new WaitForSeconds(0.2f);
                content.Find("PrivacyTog/Background_Red")?.gameObject.SetActive(true);
                yield return new WaitForSeconds(0.2f);
            }

            content.Find("PrivacyTog/Background_Red")?.gameObject.SetActive(!PrivacyPolicyToggle.isOn);
            bShake = false;
        }
        async void ClickLoginBtn()
        {
            // An AutoShow policy needs no consent. Otherwise an unticked toggle starts the shake
            // and the login request is never sent.
            if (
                AccountStateManager.Instance.Config.Distro.ShowPrivacyPolicy != PrivacyPolicyKind.AutoShow
                && !PrivacyPolicyToggle.isOn)
            {
                StartCoroutine(TwinkleRedStroke());
                return;
            }

            // Item1 of the result marks success; only then does the panel hide, which also clears
            // and masks the password. On failure the typed text stays.
            var result = await AccountSdkController.EmailOrPhoneLogin(AccountInputField.text, PasswordInputField.text);
            if (result.Item1)
            {
                HideView();
            }

            Debug.Log(string.Format("Login result is {0}", result));
        }

        void ClickGotoPhoneRegisteViewBtn()
        {
            // Finds the grant whose Type is "Password" and casts it. If its registration is
            // disabled, a message is shown with its warning, or a fixed fallback text when the
            // warning is empty, and the panel stays open.
            var passwordGt = (PasswordAuthGrantType)AccountStateManager.Instance.Config.Distro.GrantTypes.Find(grantType => grantType.Type == "Password");
            if (passwordGt.AllowRegister.Disabled)
            {
                CommonUiUtil.ShowMsg<object>(AccountSdkController.ShowLoadingTransformParent, 
                    string.IsNullOrEmpty(passwordGt.AllowRegister.DisabledWarning) ? "注册功能暂时关闭" : passwordGt.AllowRegister.DisabledWarning,
                    2);
                return;
            }
            HideView();
            EventSystem.Broadcast(NewUIEventEnum.OpenPhoneRegisteView, false);
        }

        void ClickGotoChangePasswordViewBtn()
        {
            HideView();
            // The account text currently typed is passed on to the change-password view.
            EventSystem.Broadcast<string>(NewUIEventEnum.OpenChangeAccountPasswordView, AccountInputField.text, false);
        }

        void ClickExitBtn()
        {
            EventSystem.Broadcast(NewUIEventEnum.CloseLoginView, false);
        }

        /// <summary>
        /// Masks the password and swaps which eye button is shown. HideView calls it, so the panel
        /// always reopens masked.
        /// </summary>
        void ClickPasswordSeeBtn()
        {
            UiUtil.SetInputFieldInvisible(PasswordInputField);
            PasswordSeeBtn.gameObject.SetActive(false);
            PasswordNotSeeBtn.gameObject.SetActive(true);
        }

        void ClickPasswordNotSeeBtn()
        {
            UiUtil.SetInputFieldVisible(PasswordInputField);
            PasswordSeeBtn.gameObject.SetActive(true);
            PasswordNotSeeBtn.gameObject.SetActive(false);
        }
    }
}
