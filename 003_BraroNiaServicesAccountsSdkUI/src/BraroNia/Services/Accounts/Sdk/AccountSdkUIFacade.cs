using BraroNia.Services.Accounts.Utils.UI;

namespace BraroNia.Services.Accounts.Sdk
{
    /// <summary>
    /// What the account screens ask of the screens outside this project.
    /// </summary>
    public class AccountSdkUIFacade
    {
        private static readonly AccountSdkUIFacade Facade = new AccountSdkUIFacade();

        public static AccountSdkUIFacade GetAccountSdkUIFacade()
        {
            return Facade;
        }

        /// <summary>
        /// Opens the account data screen.
        /// </summary>
        public void ClickDataBtn()
        {
            EventSystem.Broadcast(NewUIEventEnum.OpenAccountDataView, false);
        }
    }
}
