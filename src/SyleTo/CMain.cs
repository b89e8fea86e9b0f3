/*
 * Serves as the command-line entry point: it loads the Aspose license, points the shared INI path
 * at a per-process temp file and runs image-to-PDF conversion. The return value of Main becomes
 * the process exit code.
 */
using System;
using System.IO;
using System.Diagnostics;
using Aspose.Pdf;


namespace SyleTo
{ 
    public class CMain
    {
        public static void License()
        {
            string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Aspose.Total.lic");
            try
            {
                Aspose.Pdf.License l = new Aspose.Pdf.License();
                l.SetLicense(fileName);
            }
            catch (Exception ex)
            {
                // A missing or invalid license is only logged, and the program then goes on to run
                // the command.
                Console.WriteLine(string.Format("加载证书失败：{0}{1}", ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// 主程序主函数
        /// </summary>
        /// <param name="args"></param>
        public static int Main(string[] args)
        {
            License();
            int ret = 0;
            // The file name includes the current process id, such as "temp1234" in the temp
            // folder, so concurrent runs write separate INI files.
            prosses.iniFile = Path.Combine(Path.GetTempPath(), "temp" + Process.GetCurrentProcess().Id.ToString());
            if (args.Length > 1)
            {
                string type = args[0].ToLower();
                // Expected form: image2pdf <outPath> <imageListFile> [mergeName]. Any other
                // command or too few arguments leaves the exit code at 0.
                if (args.Length > 2 && type == "image2pdf")
                {
                    string mergeName = null;
                    if (args.Length > 3)
                    {
                        mergeName = args[3];
                    }
                    ret = ToPdf.ImageToPdf(args[1], args[2], mergeName);
                }
            }
            return ret;
        }
    }
}
