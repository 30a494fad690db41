/*
 * Deletes a Dropdown option when the remove button inside its item is clicked. The option is
 * chosen by the item's sibling position, the option texts are logged before and after, and the
 * list is closed and reopened 0.2 s later to show the shorter list.
 */
using System.Linq;
using BraroNia.Services.Accounts.MEC;
using BraroNia.Services.Accounts.Utils.UI;
using UnityEngine;
using UnityEngine.UI;

namespace BraroNia.Services.Accounts.Sdk.UI
{
    public class DropDownItemRemove : BaseUIView
    {
        public Button Button;
        /// <summary>
        /// Static, so SetDropDown on any instance changes the target for every DropDownItemRemove.
        /// </summary>
        private static Dropdown _dropdown;
        public override void InitView()
        {
            Button = transform.GetComponent<Button>();
            Button.gameObject.SetActive(false);
            Button.onClick.AddListener(RemoveDropDownItem);
            base.InitView();
        }

        public DropDownItemRemove SetDropDown(Dropdown dropdown)
        {
            _dropdown = dropdown;
            return this;
        }

        void RemoveDropDownItem()
        {
            Debug.LogError($"before remove:{string.Join(",",_dropdown.options.Select(a=>a.text))}");
            // Sibling index minus one, so the item at sibling index 2 removes option 1; the first
            // sibling does not count as an option.
            _dropdown.options.RemoveAt(transform.parent.GetSiblingIndex() - 1);
            Debug.LogError($"{string.Join(",",_dropdown.options.Select(a=>a.text))}");
            _dropdown.Hide();
            Timing.CallDelayed(0.2f, () => { _dropdown.Show(); });
        }
    }
}
