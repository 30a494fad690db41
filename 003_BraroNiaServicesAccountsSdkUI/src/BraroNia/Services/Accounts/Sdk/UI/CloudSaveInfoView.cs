/*
 * Shows an account and cloud save info panel with scrolling detail text and an exit button. With
 * OAuth-only login it also shows a button row that opens CloudSaveWebUrl and raises the scroll
 * view's bottom edge to make room; otherwise the row is hidden and the margin is 30. SolveCnText
 * picks the detail text by login mode and current language, and reruns on every localization
 * change until OnDestroy unsubscribes.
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
    public class CloudSaveInfoView : BaseUIView
    {
        public Button ExitBtn;
        public Button CloudSaveInfoBtn;
        public Text DetailText;
        public ScrollRect scrollRect;
        public static string CloudSaveWebUrl = "http://www.braronia.com/zh/soul-knight/cloud-save";

        public override void InitView()
        {
            ExitBtn = transform.Find("Title/ExitBtn").GetComponent<Button>();
            CloudSaveInfoBtn = transform.Find("Content/Btns/CloudSaveInfoBtn").GetComponent<Button>();
            scrollRect = transform.Find("Content/Scroll View").GetComponent<ScrollRect>();
            DetailText = scrollRect.transform.Find("Viewport/Content/Text").GetComponent<Text>();
            ExitBtn.onClick.AddListener(ClickExitBtn);
            CloudSaveInfoBtn.onClick.AddListener(ClickCloudSaveInfoBtn);

            var scrollRectRectTransform = scrollRect.GetComponent<RectTransform>();
            if (AccountStateManager.Instance.OnlyLoginByOAuth())
            {
                CloudSaveInfoBtn.transform.parent.gameObject.SetActive(true);
                // offsetMin sets the left and bottom insets. A bottom of 138.85 leaves space for
                // the visible button row, and 30 is used when the row is hidden.
                scrollRectRectTransform.offsetMin = new Vector2(30, 138.85f);
            }
            else
            {
                CloudSaveInfoBtn.transform.parent.gameObject.SetActive(false);
                scrollRectRectTransform.offsetMin = new Vector2(30, 30);
            }
            CloudSaveUiUtil.AddLocalize(transform.Find("Title/Text").GetComponent<Text>(), "cloudsave/account&cloudsave");
            CloudSaveUiUtil.AddLocalize(DetailText, "cloudsave/braronia_account_info");
            CloudSaveUiUtil.AddLocalize(CloudSaveInfoBtn.transform.Find("Text").GetComponent<Text>(), "cloudsave/more_cloudsave_info");
            // The text is set now and again on every language change, after the localizer above so
            // that the mode's text wins; OnDestroy removes that handler.
            SolveCnText();

            Localization.Instance.OnLocalizeEvent += SolveCnText;
            base.InitView();
        }
        private void SolveCnText()
        {
            if (AccountStateManager.Instance.OnlyLoginByOAuth())
            {
                // In OAuth-only mode, Chinese and Traditional Chinese pass an empty second
                // argument, while every other language passes ClientLanguage.Chinese as a string.
                if (Localization.Instance.CurrentLanguage == Enum.GetName(typeof(ClientLanguage), ClientLanguage.Chinese)
                    || Localization.Instance.CurrentLanguage == Enum.GetName(typeof(ClientLanguage), ClientLanguage.ChineseTraditional))
                {
                    DetailText.text = Localization.Instance.GetNetLocalization("cloudsave/braronia_channel_account_info", "");
                }
                else
                {
                    DetailText.text = Localization.Instance.GetNetLocalization("cloudsave/braronia_channel_account_info", ClientLanguage.Chinese.ToString());
                }
            }
            else
            {
                DetailText.text = Localization.Instance.GetNetLocalization("cloudsave/braronia_account_info", "");
            }
        }

        public override void ShowView(params object[] objects)
        {
            // A value of 1 scrolls to the top, so every show starts at the beginning of the text.
            scrollRect.verticalNormalizedPosition = 1;
            base.ShowView(objects);
        }

        public void OnDestroy()
        {
            // Removes the handler added in InitView so language changes no longer reach this
            // destroyed view.
            Localization.Instance.OnLocalizeEvent -= SolveCnText;
        }

        void ClickExitBtn()
        {
            HideView();
        }

        void ClickCloudSaveInfoBtn()
        {
            Application.OpenURL(CloudSaveWebUrl);
        }
    }
}
