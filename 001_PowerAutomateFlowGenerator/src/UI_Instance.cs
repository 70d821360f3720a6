using Azure.Identity;
using Azure.Security.KeyVault.Secrets;
using DevExpress.Xpf.Core;
using System.Windows;
using System.Windows.Controls;

namespace PowerAutomateFlowGenerator
{
    /// <summary>
    /// Both button properties must be assigned before DisableUserButtons is called, or it throws
    /// NullReferenceException.
    /// </summary>
    public class UI_Instance
    {
        public Button btn_EditUser { get; set; }
        public Button btn_DeleteUser { get; set; }
        public void DisableUserButtons()
        {
            btn_EditUser.IsEnabled = false;
            btn_DeleteUser.IsEnabled = false;
        }
    }
}
