/*
 * Runs a phone verification panel. InitView finds its child widgets by path, wires the buttons,
 * resumes any running SMS resend countdown, localizes the placeholders and caps input lengths.
 * Send SMS rejects a number equal to the last login account and otherwise asks
 * AccountSdkController to send a code. Verify raises VerifyPhoneResult with the entered values.
 * Callers set the title, guide text and header image through chainable setters and subscribe per
 * showing, because HideView empties the inputs, runs AfterHideView once and then drops both
 * subscriptions.
 */
using System;
using BraroNia.Services.Accounts.Localize;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Accounts.Utils.UI;
using BraroNia.Services.Core.Libs;
using UnityEngine;
using UnityEngine.UI;

namespace BraroNia.Services.Accounts.Sdk.UI
{
    public class CommonPhoneVerifyView : BaseUIView
    {
        #region 业务

        #region ProcessOne

        /// <param name="result">是否点击验证按钮</param>
        /// <param name="password">可空</param>
        public event Action<bool, string, string, string> VerifyPhoneResult;

        #endregion

        #region ProcessTwo(比如在隐藏界面之后执行绑定新的手机)

        /// <summary>
        ///     隐藏之后会执行这个回调
        /// </summary>
        public event Action AfterHideView;

        #endregion

        #endregion

        #region UI构建

        #region UI初始化

        /// <summary>
        /// Must run before any other member is used, since every widget field is filled here; a
        /// renamed child makes Find return null and the next call throw.
        /// </summary>
        public override void InitView()
        {
            #region 基础

            var titlePart = transform.Find("Title");
            TitleText = titlePart.Find("Text").GetComponent<Text>();
            ExitBtn = titlePart.Find("ExitBtn").GetComponent<Button>();

            ChangePhoneImageGa = titlePart.Find("ChangePhoneImage").gameObject;
            BindPhoneImageGa = titlePart.Find("BindPhoneImage").gameObject;
            SercurityVerifyImageGa = titlePart.Find("SercurityVerifyImage").gameObject;

            // SetTitleGa only looks at this array, so only these three header images can be
            // switched.
            ImageGas = new[] {ChangePhoneImageGa, BindPhoneImageGa, SercurityVerifyImageGa};

            var contentPart = transform.Find("Content");
            GuideText = contentPart.Find("GuideText").GetComponent<Text>();
            IntervalText = contentPart.Find("IntervalTextContent/IntervalText").GetComponent<Text>();

            SendSmsBtn = contentPart.Find("SmsContent/SendSmsBtn").GetComponent<Button>();
            VerifySmsCodeBtn = contentPart.Find("VerifySmsCodeBtn").GetComponent<Button>();

            PhoneNumberInputField = contentPart.Find("PhoneNumberInputField").GetComponent<InputField>();
            SmsInputField = contentPart.Find("SmsContent/SmsInputField").GetComponent<InputField>();
            PasswordInputField = contentPart.Find("PasswordInputField").GetComponent<InputField>();

            // The button's own sprite and its DisableImage child's sprite are cached here so the
            // countdown helper can swap between them.
            NormalSprite = SendSmsBtn.image.sprite;
            HideSprite = SendSmsBtn.transform.Find("DisableImage").GetComponent<Image>().sprite;

            #endregion

            #region 绑定事件

            ExitBtn.onClick.AddListener(ClickExitBtn);

            SendSmsBtn.onClick.AddListener(ClickSendSmsBtn);
            VerifySmsCodeBtn.onClick.AddListener(ClickVerifySmsCodeBtn);

            #endregion

            #region 局部初始化(获取完按钮之后去进行一些简单的初始化)

            IntervalText.gameObject.SetActive(false);
            GuideText.gameObject.SetActive(false);

            // The countdown arrives through a static event, which keeps this view referenced until
            // OnDestroy removes the handler.
            CommonUiUtil.WaitSmsTextAction += ShowSmsIntervalText;

            // If the "SendSmsCodeTag" freeze is still running, the countdown restarts from the
            // time left; for example, an end time 45 s from now shows 45 seconds.
            var (isInUnFreeze, unFreezeTime) = FrequentCheckUtil.GetUnFreezeTime("SendSmsCodeTag");
            if (isInUnFreeze && SendSmsBtn.interactable)
            {
                var ts = unFreezeTime - DateTime.Now;
                // A freeze that has already ended gives zero or negative seconds, and no countdown
                // is shown.
                if (ts.TotalSeconds > 0) ShowSmsIntervalText((float) ts.TotalSeconds);
            }

            #endregion

            //本地化
            CloudSaveUiUtil.AddLocalize(PhoneNumberInputField.transform.Find("Placeholder").GetComponent<Text>(),
                "cloudsave/cell_number");
            CloudSaveUiUtil.AddLocalize(SmsInputField.transform.Find("Placeholder").GetComponent<Text>(),
                "cloudsave/enter_verification_code");
            CloudSaveUiUtil.AddLocalize(SendSmsBtn.transform.Find("Text").GetComponent<Text>(), "cloudsave/send_sms");
            CloudSaveUiUtil.AddLocalize(VerifySmsCodeBtn.transform.Find("Text").GetComponent<Text>(),
                "cloudsave/verify_now");
            CloudSaveUiUtil.AddLocalize(PasswordInputField.transform.Find("Placeholder").GetComponent<Text>(),
                "cloudsave/password");

            //限制文本输入长度
            PhoneNumberInputField.onValueChanged.AddListener(a => UiUtil.LimitInputFieldLength(PhoneNumberInputField, a, 11));
            // Together with the listener above, this caps phone numbers at 11 characters and SMS
            // codes at 6 on every edit.
            SmsInputField.onValueChanged.AddListener(a => UiUtil.LimitInputFieldLength(SmsInputField, a, 6));

            base.InitView();
        }

        #endregion

        public void SetTitleGa(GameObject ga)
        {
            // Only the image identical to the given object stays active; null or any other object
            // hides all three.
            foreach (var image in ImageGas) image.SetActive(ga == image);
        }

        public void OnDestroy()
        {
            CommonUiUtil.WaitSmsTextAction -= ShowSmsIntervalText;
        }

        private void ShowSmsIntervalText(float seconds)
        {
            // Gives the seconds, SendSmsBtn and both cached sprites to the shared countdown
            // helper.
            CloudSaveUiUtil.ShowIntervalBtnText(seconds, SendSmsBtn, null, NormalSprite, HideSprite);
        }

        #region UI回调

        #region 基础功能

        /// <summary>
        ///     点击退出按钮
        /// </summary>
        private void ClickExitBtn()
        {
            // HideView runs first, so AfterHideView handlers fire before the facade's
            // ClickDataBtn.
            HideView();
            AccountSdkUIFacade.GetAccountSdkUIFacade().ClickDataBtn();
        }

        private async void ClickSendSmsBtn()
        {
            // Exact string equality: the same number written with spaces or a prefix is not caught
            // here, and a 4-second localized message is shown instead of sending.
            if (AccountStateManager.Instance.State.View.LastLoginAccount == PhoneNumberInputField.text)
            {
                var alreadyBindInfo = Singleton<Localization>.Instance.GetNetLocalization(
                    "cloudsave/change_phonenumber_different",
                    "请修改不同的手机号");
                CommonUiUtil.ShowMsg<object>(AccountSdkController.ShowLoadingTransformParent, alreadyBindInfo, 4f);
            }
            else
            {
                // The number is not checked here beyond the 11-character cap on the field.
                await AccountSdkController.SendSmsCode(PhoneNumberInputField.text);
            }
        }

        private void ClickVerifySmsCodeBtn()
        {
            // Arguments go in the order true, phone number, password, SMS code, read from the
            // fields at click time.
            VerifyPhoneResult?.Invoke(true, PhoneNumberInputField.text, PasswordInputField.text, SmsInputField.text);
        }

        #endregion

        #endregion

        #region UI组件

        /// <returns>方便链式调用</returns>
        public CommonPhoneVerifyView SetTitleText(string text)
        {
            TitleText.text = text;
            return this;
        }

        /// <returns>方便链式调用</returns>
        public CommonPhoneVerifyView SetGuideText(string text)
        {
            // InitView hides the guide, so this setter must show it again; HideGuideText undoes
            // it.
            GuideText.gameObject.SetActive(true);
            GuideText.text = text;
            return this;
        }

        /// <summary>
        ///     隐藏引导文本
        /// </summary>
        /// <returns>方便链式调用</returns>
        public CommonPhoneVerifyView HideGuideText()
        {
            GuideText.gameObject.SetActive(false);
            return this;
        }

        #endregion

        #region 覆盖基类方法

        public override void ShowView(params object[] objects)
        {
            base.ShowView(objects);

            // Marking each input's text graphic dirty makes Unity UI rebuild it as the panel
            // appears.
            PhoneNumberInputField.textComponent?.SetAllDirty();
            SmsInputField.textComponent?.SetAllDirty();
            PasswordInputField.textComponent?.SetAllDirty();
        }

        public override void HideView(params object[] objects)
        {
            base.HideView(objects);
            // Subscribers from one showing never see results from the next, so callers must
            // subscribe again before each ShowView.
            VerifyPhoneResult = null;

            // Emptied on hide so the next showing starts with blank phone, code and password.
            PhoneNumberInputField.text = string.Empty;
            SmsInputField.text = string.Empty;
            PasswordInputField.text = string.Empty;

            // A throwing handler is only logged, so the clearing below still happens.
            try
            {
                AfterHideView?.Invoke();
            }
            catch (Exception ex)
            {
                Singleton<LogHelper>.Instance.LogError($"CommonPhoneVerifyView AfterHideView Err {ex}");
            }

            // Handlers therefore run on at most one hide.
            AfterHideView = null;
        }

        #endregion

        #region 展示组件筛选

        /// <summary>
        /// Public so callers can hand one of them to SetTitleGa.
        /// </summary>
        public GameObject ChangePhoneImageGa;
        public GameObject BindPhoneImageGa;
        public GameObject SercurityVerifyImageGa;
        private Text TitleText;
        private Text GuideText;
        private Text IntervalText;

        private Button ExitBtn;
        private Button SendSmsBtn;
        private Button VerifySmsCodeBtn;

        public InputField PhoneNumberInputField;
        public InputField SmsInputField;
        public InputField PasswordInputField;
        private GameObject[] ImageGas;

        public Sprite NormalSprite;
        public Sprite HideSprite;

        #endregion

        #endregion
    }
}
