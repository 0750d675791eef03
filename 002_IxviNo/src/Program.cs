/*
 * Starts the application: it refuses to run a second copy, relaunches itself elevated when not
 * running as an administrator, and otherwise loads the options, prepares the database and runs the
 * main form.
 */
using System;
using System.Windows.Forms;

namespace IxviNo {
    static class Program {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main() {
            string processName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
            // The count includes the current process, so more than one means another copy is
            // already running. No message loop has started yet, so Main simply returns after the
            // message.
            if (System.Diagnostics.Process.GetProcessesByName(processName).Length > 1) {
                MessageBox.Show("The program has running！", "Prompt", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Application.Exit();
            } else {
                // The non-elevated process only launches the elevated copy and then returns
                // without loading anything.
                if (!IsRunningAsAdministrator()) {
                    // 如果不是以管理员权限运行，重新以管理员权限启动程序
                    RestartAsAdministrator();
                } else {
                    try {
                        // An exception from these steps, or from the form while it runs, is shown
                        // in the message box below, and Main then returns.
                        AppOptions.Load();
                        DBService.Init();
                        // Both settings must be made before the first window is created, so they
                        // come before FormMain is constructed.
                        Application.EnableVisualStyles();
                        Application.SetCompatibleTextRenderingDefault(false);
                        Application.Run(new FormMain());
                    } catch (Exception ex) {
                        MessageBox.Show(ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        private static bool IsRunningAsAdministrator() {
            // 获取当前用户的 Windows 身份
            System.Security.Principal.WindowsIdentity identity = System.Security.Principal.WindowsIdentity.GetCurrent();
            System.Security.Principal.WindowsPrincipal principal = new System.Security.Principal.WindowsPrincipal(identity);

            // 检查当前用户是否是管理员角色
            return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }
        /// <summary>
        /// The runas verb works only through the shell, which is why UseShellExecute is set. If the
        /// elevation prompt is declined, Process.Start throws and the message is shown.
        /// </summary>
        private static void RestartAsAdministrator() {
            // 以管理员权限重新启动程序
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo {
                FileName = Application.ExecutablePath,
                UseShellExecute = true,
                Verb = "runas" // 使用 "runas" 动作以管理员权限运行
            };

            try {
                System.Diagnostics.Process.Start(startInfo);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message??"", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
