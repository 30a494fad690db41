using System;
using System.Linq;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Core;
using UnityEngine;
using UnityEngine.UI;

namespace BraroNia.Services.Accounts.Sdk.UI
{
    /// <summary>
    /// Fills the Dropdown beside it with the remembered accounts, most recent first, and tells which
    /// one is picked.
    /// </summary>
    public class AccountDropdown : MonoBehaviour
    {
        public InputField TargetInputField;
        private Dropdown dropdown;

        public event Action<string> OnValueChange;

        private static ServiceCache Cache => AccountStateManager.Instance.Core.Cache;

        private void Awake()
        {
            dropdown = GetComponent<Dropdown>();
            dropdown.onValueChanged.AddListener(index => OnValueChange?.Invoke(dropdown.options[index].text));
            transform.Find("Template/Viewport/Content/Item/RemoveBtn")?.GetOrAddComponent<DropDownItemRemove>().SetDropDown(dropdown);
            ShowAccounts();
        }

        public void InvokeFirstValue()
        {
            if (dropdown.options.Count > 0)
            {
                OnValueChange?.Invoke(dropdown.options[0].text);
            }
        }

        /// <summary>
        /// Remembers the account as the most recent one.
        /// </summary>
        public void AddAccounts(string account)
        {
            Cache.Accounts.Remove(account);
            Cache.Accounts.Insert(0, account);
            Cache.Save();
            ShowAccounts();
        }

        /// <summary>
        /// Remembers what the Dropdown still holds, once accounts have been removed from it.
        /// </summary>
        public void OnDestroy()
        {
            Cache.Accounts = dropdown.options.Select(option => option.text).ToList();
            Cache.Save();
        }

        private void ShowAccounts()
        {
            dropdown.options = Cache.Accounts.Select(account => new Dropdown.OptionData(account)).ToList();
        }
    }
}
