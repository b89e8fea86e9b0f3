/*
 * Performs page-level PDF work through Aspose.Pdf: copying selected pages into a new file,
 * removing a password, merging several files, and compressing with an optional diagonal text
 * watermark. The path-based methods report problems on the console and return 1 for success and 0
 * for failure. The compression methods return 2 when the result is not smaller than the source.
 * Page selections are parsed by Util.GetPage, and a null or empty selection means every page.
 * Compress first optimizes the whole document, and if that returns 0 it optimizes page by page in
 * temporary files that Merge joins back together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Aspose.Pdf;
using Aspose.Pdf.Facades;
using Aspose.Pdf.Optimization;
using System.Diagnostics;

class OperPdf
{
    /// <summary>
    /// Opens the source with the optional password and hands it to the Document overload. Any
    /// exception from opening, page lookup or saving is caught here and turns into 0.
    /// </summary>
    public static int Split(string pdfFile, string outFile, string pageRange, string filePwd)
    {
        
        if (!File.Exists(pdfFile))
        {
            Console.WriteLine("源文件不存在！");
            return 0;
        }
        try
        {
            Document srcdoc = new Document(pdfFile, string.IsNullOrEmpty(filePwd) ? "" : filePwd);
            Split(srcdoc, outFile, pageRange);
            srcdoc.FreeMemory();
            srcdoc.Dispose();
            return 1;
        }
        catch (Exception ex)
        {
            Console.WriteLine(string.Format("转换失败：{0}{1}", ex.Message, ex.StackTrace));
            return 0;
        }
    }

    /// <summary>
    /// Copies the chosen pages, in the order GetPage returns them, into a fresh document and saves
    /// it. For example "3,1" on a five-page file writes page 3 and then page 1.
    /// </summary>
    public static void Split(Document pdfDoc, string outFile, string pageRange)
    {
        List<int> pages = Util.GetPage(pageRange, pdfDoc.Pages.Count);
        // GetPage returns null for an empty selection or for text it cannot parse, so both fall
        // back to copying all pages.
        if (pages == null || pages.Count < 1)
        {
            pages = new List<int>();
            for (int i = 1; i <= pdfDoc.Pages.Count; i++)
            {
                pages.Add(i);
            }
        }
        Document pdfd = new Document();
        foreach (int i in pages)
        {
            pdfd.Pages.Add(pdfDoc.Pages[i]);
        }
        pdfd.Save(outFile);
        pdfd.FreeMemory();
        pdfd.Dispose();
    }

    /// <summary>
    /// 去除pdf文件密码
    /// </summary>
    public static int Decode(string pdfFile, string outFile, string filePwd)
    {
        if (!File.Exists(pdfFile))
        {
            Console.WriteLine("源文件不存在！");
            return 0;
        }

        try
        {
            Document doc = new Document(pdfFile, string.IsNullOrEmpty(filePwd) ? "" : filePwd);
            // Removes the encryption from the opened document so the saved copy needs no password.
            // Opening still needs the right password when the file has one.
            doc.Decrypt();
            doc.Save(outFile);
            doc.FreeMemory();
            doc.Dispose();
            return 1;
        }
        catch (Exception ex)
        {
            Console.WriteLine(string.Format("转换失败：{0}{1}", ex.Message, ex.StackTrace));
            return 0;
        }
    }
    #region 合并文件
    /// <summary>
    /// 合并文件
    /// </summary>
    /// <param name="outFile">合并之后文件</param>
    /// <param name="fileList">合并文件列表，文件名|文件打开密码|页码</param>
    public static int Merge(string outFile, List<string> fileList)
    {
        List<Document> srcDocs = new List<Document>();
        try
        {
            Document pdfd = new Document();
            foreach (string str in fileList)
            {
                // Each entry is "path|password|pages", and trailing parts may be left out. For
                // example "a.pdf||2-3" opens a.pdf without a password and takes pages 2 and 3.
                string[] strArr = str.Split(new char[] { '|' });
                string pdfFile=strArr[0];
                string pwd=strArr.Length>1?strArr[1]:"";
                string pages = strArr.Length > 2 ? strArr[2] : "";

                // Source documents opened here stay open until the merged file is saved, and are
                // disposed after it, or after a failing entry, so their files can be deleted.
                Document pdfd2 = new Document(pdfFile, string.IsNullOrEmpty(pwd) ? "" : pwd);
                srcDocs.Add(pdfd2);
                // Page numbers are checked against this source's own page count, so each entry's
                // range is clipped separately.
                List<int> pglist =  Util.GetPage(pages, pdfd2.Pages.Count);
                if (pglist==null || pglist.Count<1)
                {
                    pglist = new List<int>();
                    for (int i = 1; i <= pdfd2.Pages.Count; i++)
                    {
                        pglist.Add(i);
                    }
                }
                foreach(int i in pglist)
                {
                    // Pages are appended in entry order and then page-list order, so the merged
                    // page order follows the input list.
                    pdfd.Pages.Add(pdfd2.Pages[i]);
                }
            }

            pdfd.Save(outFile);
            pdfd.FreeMemory();
            pdfd.Dispose();
            return 1;
        }
        catch (Exception ex)
        {
            Console.WriteLine(string.Format("转换失败：{0}{1}", ex.Message, ex.StackTrace));
            return 0;
        }
        finally
        {
            foreach (Document srcDoc in srcDocs)
            {
                srcDoc.Dispose();
            }
        }
    }
    #endregion

    /// <summary>
    /// 压缩pdf文件
    /// </summary>
    public static int Compress(string pdfFile, string outFile, int Quality, string filePwd, string waterTxt, int waterPageNum)
    {
        // Forces a collection between the two attempts so the memory from the first attempt is
        // released before the second starts.
        int ret=Compress1(pdfFile, outFile, Quality, filePwd,waterTxt,waterPageNum);
        System.GC.Collect();
        // Only a failure (0) triggers the page-by-page method. A result of 2 means the output
        // grew, and it is returned without retrying.
        if (ret==0)
        {
            ret = Compress2(pdfFile, outFile, Quality, filePwd, waterTxt, waterPageNum);
        }
        return ret;
    }
    /// <summary>
    /// 压缩方式2
    /// </summary>
    public static int Compress2(string pdfFile, string outFile, int Quality, string filePwd, string waterTxt, int waterPageNum)
    {
        if (!File.Exists(pdfFile))
        {
            Console.WriteLine("源文件不存在！");
            return 0;
        }
        //创建随机文件夹保存分
        string tempDir = Path.Combine(Path.GetTempPath(), string.Format("{0:N}", Guid.NewGuid()));
        if (!Directory.Exists(tempDir))
        {
            Directory.CreateDirectory(tempDir);
        }
        // Holds every per-page temporary file so that the cleanup after the try block can delete
        // them before removing the folder. Directory.Delete without recursion needs the folder to
        // be empty.
        List<string> outFileList = new List<string>();
        int ret = 0;
        try
        {
            Document doc = new Document(pdfFile, string.IsNullOrEmpty(filePwd) ? "" : filePwd);
            OptimizationOptions oo = new OptimizationOptions();
            oo.LinkDuplcateStreams = true;
            oo.RemoveUnusedObjects = true;
            oo.RemoveUnusedStreams = true;
            oo.AllowReusePageContent = true;
            oo.UnembedFonts = false;
            oo.ImageCompressionOptions.CompressImages = true;
            oo.ImageCompressionOptions.ImageQuality = Quality;

            //添加水印
            TextStamp txtStamp = null;
            // The stamp is built once and reused for each watermarked page. It is only created
            // when there is text and a positive page count.
            if (!string.IsNullOrEmpty(waterTxt) && waterPageNum > 0)
            {
                txtStamp = new TextStamp(new FormattedText(waterTxt, System.Drawing.Color.Blue, System.Drawing.Color.Transparent, FontStyle.Helvetica, EncodingType.Unicode, true, 50));
                txtStamp.Opacity = 0.5;
                txtStamp.RotateAngle = 45;
                txtStamp.HorizontalAlignment = HorizontalAlignment.Center;
                txtStamp.VerticalAlignment = VerticalAlignment.Center;
            }

            for (int i = 1; i <= doc.Pages.Count; i++)
            {
                // Watermarks the first waterPageNum pages. A count larger than the document simply
                // covers every page.
                if (txtStamp!=null && i <= waterPageNum)
                {
                    //添加水印
                    doc.Pages[i].AddStamp(txtStamp);
                }

                Document doc2 = new Document();
                // Each page is written alone to "<tempDir>\<page>.pdf" and then reopened from disk
                // for optimization. Each optimized page is saved and disposed before the next one,
                // so only one page document is open at a time.
                doc2.Pages.Add(doc.Pages[i]);
                string file2 = string.Format(@"{0}\{1}.pdf",tempDir,i);
                doc2.Save(file2);
                outFileList.Add(file2);
                doc2.FreeMemory();
                doc2.Dispose();

                Document doc3 = new Document(file2);
                doc3.OptimizeResources(oo);
                doc3.Save(file2);
                doc3.FreeMemory();
                doc3.Dispose();
                System.GC.Collect();
            }
            System.GC.Collect();
            doc.FreeMemory();
            doc.Dispose();

            // Merge receives plain paths without passwords or page sets, so every page of each
            // temporary file is joined in page order. If Merge returns 0, ret stays 0.
            if (Merge(outFile, outFileList) == 1)
            {
                FileInfo fi = new FileInfo(pdfFile);
                FileInfo fi2 = new FileInfo(outFile);
                // A merged file that is not smaller than the source is deleted and reported as 2.
                // For example, a 5 MB source that produces 5.2 MB gives 2 and no output file.
                if (fi2.Length >= fi.Length)
                {
                    File.Delete(outFile);
                    Console.WriteLine("无法压缩，请改变压缩质量。");
                    ret = 2;
                }
                else
                {
                    ret = 1;
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(string.Format("压缩失败2：{0}{1}", ex.Message, ex.StackTrace));
            ret = 0;
        }
        //清除临时文件
        foreach (string file in outFileList)
        {
            File.Delete(file);
        }
        Directory.Delete(tempDir);
        return ret;

    }
    /// <summary>
    /// 压缩方式1
    /// </summary>
    public static int Compress1(string pdfFile, string outFile, int Quality, string filePwd, string waterTxt, int waterPageNum)
    {
        if (!File.Exists(pdfFile))
        {
            Console.WriteLine("源文件不存在！");
            return 0;
        }
        try
        {
            Document doc = new Document(pdfFile, string.IsNullOrEmpty(filePwd) ? "" : filePwd);
          
            //添加水印
            if (!string.IsNullOrEmpty(waterTxt) && waterPageNum>0)
            {
                //添加水印
                TextStamp txtStamp = new TextStamp(new FormattedText(waterTxt, System.Drawing.Color.Blue, System.Drawing.Color.Transparent, FontStyle.Helvetica, EncodingType.Unicode, true, 50));
                txtStamp.Opacity = 0.5;
                txtStamp.RotateAngle = 45;
                txtStamp.HorizontalAlignment = HorizontalAlignment.Center;
                txtStamp.VerticalAlignment = VerticalAlignment.Center;
                // Stamps pages 1 to waterPageNum. Any page that throws, such as an index past the
                // last page, is skipped by the inner catch, so a large count does not end the
                // compression.
                for (int i = 1; i <= waterPageNum; i++)
                {
                    try
                    {
                        doc.Pages[i].AddStamp(txtStamp);
                    }
                    catch
                    {
                        continue;
                    }
                    System.GC.Collect();
                }
            }
            System.GC.Collect();
            OptimizationOptions oo = new OptimizationOptions();
            oo.LinkDuplcateStreams = true;
            oo.RemoveUnusedObjects = true;
            oo.RemoveUnusedStreams = true;
            oo.AllowReusePageContent = true;
            oo.UnembedFonts = false;
            oo.ImageCompressionOptions.CompressImages = true;
            oo.ImageCompressionOptions.ImageQuality = Quality;
            // Uses the same options as the page-by-page method, but applies them once to the whole
            // document in memory. ImageQuality is passed on unchanged from the caller.
            doc.OptimizeResources(oo);

            doc.Save(outFile);
            doc.FreeMemory();
            doc.Dispose();

            FileInfo fi = new FileInfo(pdfFile);
            FileInfo fi2 = new FileInfo(outFile);
            // Applies the same size check as the page-by-page method: the output is removed and 2
            // returned unless it is strictly smaller than the source.
            if (fi2.Length >= fi.Length)
            {
                File.Delete(outFile);
                Console.WriteLine("无法压缩，请改变压缩质量。");
                return 2;
            }
            return 1;
        }
        catch (Exception ex)
        {
            Console.WriteLine(string.Format("压缩失败1：{0}{1}", ex.Message, ex.StackTrace));
            return 0;
        }
    }
}
