/*
 * Starts a process with no visible window and all three standard streams redirected, optionally
 * under supplied credentials, then writes one command line to its standard input and closes it. It
 * gathers everything the process printed into output and waits for the process to end. Success is
 * reported only when the exit code is zero.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security;

namespace CALTETIX.ProgramUpdate.Common.Utils
{
    public class CommandUtils
    {
        /// <summary>
        /// 执行指定命令的重载。能避免DOS命令窗口闪烁
        /// </summary>
        /// <param name="procName">命令字符</param>
        /// <param name="comdline">要执行的命令Command</param>
        /// <returns>执行结果。True:成功；False:失败</returns>
        public static bool ExecuteCommand(string procName, string comdline, string userName, string password, out string output)
        {
            Process p = new Process();//声明并创建进程类实例p
            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = procName;
            info.RedirectStandardError = true;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.WindowStyle = ProcessWindowStyle.Hidden;
            p.StartInfo = info;

            // Credentials are applied only when both strings are non-empty; neither may be null,
            // because Equals is called on them.
            if (!userName.Equals(string.Empty) && !password.Equals(string.Empty))
            {
                info.UserName = userName;
                SecureString securePassword = new SecureString();
                foreach (char c in password.ToCharArray())
                {
                    securePassword.AppendChar(c);
                }
                info.Password = securePassword;
            }
            p.Start();//启动

            StreamWriter sw = p.StandardInput;
            sw.WriteLine(comdline);
            // Closing standard input marks the end of input, so a child that reads commands until
            // then can finish before WaitForExit.
            sw.Close();

            StreamReader reader = p.StandardOutput;//截取输出流
            StreamReader readererror = p.StandardError;//截取错误信息
            // Standard error is read while standard output is, so a child that fills either pipe
            // cannot block; the two are concatenated rather than interleaved.
            var error = readererror.ReadToEndAsync();
            output = reader.ReadToEnd() + error.Result;
            p.WaitForExit();//等待执行
            int exitCode = p.ExitCode;
            p.Close();//关闭进程
            // A non-zero exit code returns false, yet output still holds what the process printed.
            return exitCode == 0;
        }
    }
}
