/*
 * Writes key/value pairs into the INI file named by iniFile through the Windows profile API and
 * echoes each pair to the console.
 */
using System;
using System.Runtime.InteropServices;

class prosses
{
    #region 声明WindowsAPI的用来读写ini文件的函数
    [DllImport("kernel32")]
    private static extern int WritePrivateProfileString(string lpApplicationName, string lpKeyName, string lpString, string lpFileName);
    #endregion
    //定义公用ini文件
    public static string iniFile;

    /// <summary>
    /// 写入INI文件
    /// </summary>
    /// <param name="section"></param>
    /// <param name="key"></param>
    /// <param name="value"></param>
    public static void Write(string section, string key, string value)
    {
        // Write does nothing until Main has assigned iniFile, so callers need no separate check.
        if (iniFile == null)
        {
            return;
        }
        else
        {
            // WritePrivateProfileString creates or updates key=value under [section] in iniFile.
            WritePrivateProfileString(section, key, value, iniFile);
            Console.WriteLine(string.Format("{0}", section));
            Console.WriteLine(string.Format("{0}={1}", key, value));
        }

    }
}
