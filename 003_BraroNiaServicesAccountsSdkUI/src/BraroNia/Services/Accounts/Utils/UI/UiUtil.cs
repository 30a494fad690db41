using System;
using System.Collections;
using BraroNia.Services.Accounts.Localize;
using BraroNia.Services.Accounts.MEC;
using UnityEngine;
using UnityEngine.UI;

namespace BraroNia.Services.Accounts.Utils.UI
{
    public static class UiUtil
    {
        public static void SetInputFieldInvisible(InputField inputField)
        {
            inputField.contentType = InputField.ContentType.Password;
        }

        public static void SetInputFieldVisible(InputField inputField)
        {
            inputField.contentType = InputField.ContentType.Standard;
        }

        /// <summary>
        /// Cuts the field's text to at most maxLength characters.
        /// </summary>
        public static void LimitInputFieldLength(InputField inputField, string text, int maxLength)
        {
            if (text.Length > maxLength)
            {
                inputField.text = text.Substring(0, maxLength);
            }
        }
    }

    public static class CommonUiUtil
    {
        /// <summary>
        /// Raised with the seconds to wait before another code may be sent.
        /// </summary>
        public static Action<float> WaitSmsTextAction;

        /// <summary>
        /// Shows the text in the object "Msg" under the parent for the given seconds.
        /// </summary>
        public static void ShowMsg<T>(Transform parent, string text, float seconds)
        {
            var message = parent?.Find("Msg");
            if (message == null)
            {
                message = new GameObject("Msg").transform;
                message.gameObject.AddComponent<Text>();
                message.SetParent(parent);
            }

            message.GetComponent<Text>().text = text;
            message.gameObject.SetActive(true);
            Timing.CallDelayed(seconds, () => message.gameObject.SetActive(false));
        }
    }

    public static class CloudSaveUiUtil
    {
        /// <summary>
        /// Sets the key's text in the current language, and again on each change of language.
        /// </summary>
        public static void AddLocalize(Text text, string key)
        {
            var defaultText = text.text;
            void Localize() => text.text = Localization.Instance.GetNetLocalization(key, defaultText);
            Localize();
            Localization.Instance.OnLocalizeEvent += Localize;
        }

        /// <summary>
        /// Disables the button with the disabled sprite and counts the seconds down on its text (or on
        /// the interval text given), then restores it.
        /// </summary>
        public static void ShowIntervalBtnText(float seconds, Button button, Text intervalText, Sprite normalSprite, Sprite disabledSprite)
        {
            var label = intervalText ?? button.transform.Find("Text").GetComponent<Text>();
            var restoredText = label.text;

            IEnumerator CountDown()
            {
                for (var left = (int)Math.Ceiling(seconds); left > 0; left--)
                {
                    label.text = left + "s";
                    yield return new WaitForSeconds(1);
                }

                label.text = restoredText;
                button.image.sprite = normalSprite;
                button.interactable = true;
            }

            button.interactable = false;
            button.image.sprite = disabledSprite;
            button.StartCoroutine(CountDown());
        }
    }
}
