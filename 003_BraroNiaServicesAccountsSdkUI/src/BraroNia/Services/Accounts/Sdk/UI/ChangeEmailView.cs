/*
 * Runs the change-email panel. InitView binds controls by fixed path, subscribes to a shared SMS
 * countdown event and resumes a countdown still pending from an earlier send, then wires the
 * buttons and localized texts. ShowView shows the current email only when the user has one. The
 * send button refuses a new address equal to the current one before requesting a code. The change
 * button submits the new address, password and code, and hides the panel on success. HideView
 * clears the typed fields, and OnDestroy drops the countdown subscription.
 */
using BraroNia.Services.Accounts.Localize;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Accounts.Utils.UI;
using BraroNia.Services.Core.Libs;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
namespace BraroNia.Services.Accounts.Sdk.UI
{
    public class ChangeEmailView : BaseUIView
    {
        public InputField EmailInputField;
        public InputField NewEmailInputField;
        public InputField PasswordInputField;
        public InputField VerificationCodeInputField;
        public Button ExitBtn;
        public Button SendVerificationCodeBtn;
        public Button ChangeEmailBtn;
        public GameObject PasswordDiffGa;
        public Sprite NormalSprite;
        public Sprite HideSprite;

        public override void InitView()
        {
            Transform loginRegisteEmailContent = transform.Find("EmailLoginRegisteContent/Content");
            EmailInputField = loginRegisteEmailContent.Find("EmailInputField").GetComponent<InputField>();
            NewEmailInputField = loginRegisteEmailContent.Find("NewEmailInputField").GetComponent<InputField>();

            VerificationCodeInputField = loginRegisteEmailContent.Find("VerificationCodeContent/VerificationCodeInputField").GetComponent<InputField>();
            SendVerificationCodeBtn = loginRegisteEmailContent.Find("VerificationCodeContent/SendVerificationCodeBtn").GetComponent<Button>();
            PasswordInputField = loginRegisteEmailContent.Find("PasswordInputField").GetComponent<InputField>();

            ExitBtn = transform.Find("Title/ExitBtn").GetComponent<Button>();
            ChangeEmailBtn = loginRegisteEmailContent.Find("ChangeEmailBtn").GetComponent<Button>();
            PasswordDiffGa = NewEmailInputField.transform.Find("DiffImage").gameObject;
            // The button's current sprite is kept as the normal look and the DisableImage child's
            // sprite as the counting-down look. Both are handed to ShowIntervalBtnText.
            NormalSprite = SendVerificationCodeBtn.image.sprite;
            HideSprite = SendVerificationCodeBtn.transform.Find("DisableImage").GetComponent<Image>().sprite;
            // Added here and removed in OnDestroy; without the removal the static event would keep
            // calling into a destroyed view.
            CommonUiUtil.WaitSmsTextAction += ShowVerificationCodeIntervalText;
            // When Item1 is true, Item2 is compared with now. For example, an unfreeze time 40 s
            // ahead gives a countdown from about 40, while a time already past shows nothing.
            var checkResult = FrequentCheckUtil.GetUnFreezeTime("SendSmsCodeTag");

            if (checkResult.Item1 && SendVerificationCodeBtn.interactable)
            {
                TimeSpan leftTime = checkResult.Item2 - DateTime.Now;
                if (leftTime.TotalSeconds > 0)
                {
                    ShowVerificationCodeIntervalText((float)leftTime.TotalSeconds);
                }
            }

            PasswordDiffGa.SetActive(false);
            ExitBtn.onClick.AddListener(ClickExitBtn);
            SendVerificationCodeBtn.onClick.AddListener(ClickSendVerificationCodeBtn);
            ChangeEmailBtn.onClick.AddListener(ClickChangeEmailBtn);

            CloudSaveUiUtil.AddLocalize(transform.Find("Title/Text").GetComponent<Text>(), "cloudsave/change_email");
            CloudSaveUiUtil.AddLocalize(EmailInputField.transform.Find("Placeholder").GetComponent<Text>(), "cloudsave/currect_email");
            CloudSaveUiUtil.AddLocalize(NewEmailInputField.transform.Find("Placeholder").GetComponent<Text>(), "cloudsave/new_email");
            CloudSaveUiUtil.AddLocalize(ChangeEmailBtn.transform.Find("Text").GetComponent<Text>(), "cloudsave/change_email");
            CloudSaveUiUtil.AddLocalize(VerificationCodeInputField.transform.Find("Placeholder").GetComponent<Text>(), "cloudsave/enter_verification_code");
            CloudSaveUiUtil.AddLocalize(SendVerificationCodeBtn.transform.Find("Text").GetComponent<Text>(), "cloudsave/send_sms");
            CloudSaveUiUtil.AddLocalize(PasswordInputField.transform.Find("Placeholder").GetComponent<Text>(), "cloudsave/password");
            base.InitView();
        }

        void ShowVerificationCodeIntervalText(float seconds)
        {
            CloudSaveUiUtil.ShowIntervalBtnText(seconds, SendVerificationCodeBtn, null, NormalSprite, HideSprite);
        }

        async void ClickSendVerificationCodeBtn()
        {
            // A new address equal to the user's current email shows a message for 4 and sends no
            // code.
            if (AccountStateManager.Instance.State.User?.Email == NewEmailInputField.text)
            {
                string msg = Localization.Instance.GetNetLocalization("cloudsave/email_already_in_use", "请修改不同的邮箱");
                CommonUiUtil.ShowMsg<object>(AccountSdkController.ShowLoadingTransformParent, msg, 4);
                return;
            }
            await AccountSdkController.SendEmailCode(NewEmailInputField.text);
        }

        public override void ShowView(params object[] objects)
        {
            EmailInputField.textComponent?.SetAllDirty();
            NewEmailInputField.textComponent?.SetAllDirty();
            PasswordInputField.textComponent?.SetAllDirty();
            VerificationCodeInputField.textComponent?.SetAllDirty();
            // State.User is used here without a null check, so ShowView expects a user to be
            // present.
            if (string.IsNullOrEmpty(AccountStateManager.Instance.State.User.Email))
            {
                EmailInputField.gameObject.SetActive(false);
            }
            else
            {
                EmailInputField.gameObject.SetActive(true);
                EmailInputField.text = AccountStateManager.Instance.State.User.Email;
            }

            base.ShowView(objects);
        }

        void ClickExitBtn()
        {
            HideView();
            // Besides hiding, exiting calls ClickDataBtn on the facade instance.
            AccountSdkUIFacade.GetAccountSdkUIFacade().ClickDataBtn();
        }

        public override void HideView(params object[] objects)
        {
            base.HideView(objects);
            // The current-email field is not cleared, because ShowView fills it again from the
            // user state.
            NewEmailInputField.text = string.Empty;
            PasswordInputField.text = string.Empty;
            VerificationCodeInputField.text = string.Empty;
        }

        async void ClickChangeEmailBtn()
        {
            var result =
                await AccountSdkController.EmailChangeAccount(NewEmailInputField.text, PasswordInputField.text, VerificationCodeInputField.text);
            // Only a true Item1 hides the panel, which also empties the typed fields; on failure
            // they stay for another try.
            if (result.Item1)
            {
                HideView();
            }

            Debug.Log(string.Format("ClickChangeEmailBtn {0}", result));
        }

        private void OnDestroy()
        {
            CommonUiUtil.WaitSmsTextAction -= ShowVerificationCodeIntervalText;
        }
    }
}
