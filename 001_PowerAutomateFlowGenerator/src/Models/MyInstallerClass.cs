/*
 * Once an installation commits, starts the installed executable found beside the installed
 * assembly.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;

namespace PowerAutomateFlowGenerator.Models
{
    [RunInstaller(true)]
    public class MyInstallerClass : Installer
    {
        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);

            // Launch the installed application
            string installPath = Context.Parameters["AssemblyPath"];
            // Only the directory of the AssemblyPath context parameter is used; the executable
            // name is joined to it.
            string appPath = Path.Combine(Path.GetDirectoryName(installPath), "PowerIQ.exe");
            Process.Start(appPath);
        }
    }
}
