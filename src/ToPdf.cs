/*
 * Converts image files into single-page PDFs whose page size matches the image's pixel size. One
 * overload converts a list and reports each result by position. The other reads the list from a
 * text file and can merge the results into one named PDF through OperPdf.Merge, using a temporary
 * folder that it deletes afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Aspose.Pdf;
using System.Drawing;
using System.Drawing.Imaging;

class ToPdf
{
    /// <summary>
    /// Returns a list with exactly one entry per input image at the same index. The entry is the
    /// written PDF path, or "" when that image failed or its output file is missing.
    /// </summary>
    public static List<string> ImageToPdf(string outPath, List<string> imageList)
    {
        List<string> outList = new List<string>();
        for (int i = 0; i < imageList.Count; i++)
        {
            System.Drawing.Image image = null;
            try
            {
                image = System.Drawing.Image.FromFile(imageList[i]);
                int newWidth = image.Width;
                int newHeight = image.Height;
                // The product is computed as long, so a huge image cannot wrap below the limit.
                long pixelTotal = (long)newWidth * newHeight;
                long maxPixels = 100000000;
                if (pixelTotal > maxPixels)
                {
                    // Both sides are divided by the same ratio, so the area shrinks by the ratio
                    // squared. For example, 20000x10000 (2e8 pixels) gives ratio 2 and becomes
                    // 10000x5000, that is 5e7 pixels.
                    double ratio = pixelTotal * 1.0 / maxPixels;
                    newWidth = (int)(newWidth / ratio);
                    newHeight = (int)(newHeight / ratio);
                    Bitmap map = new Bitmap(newWidth, newHeight, PixelFormat.Format32bppArgb);
                    Graphics g = Graphics.FromImage(map);
                    g.DrawImage(image, new System.Drawing.Rectangle(0, 0, newWidth, newHeight));
                    g.Dispose();
                    image.Dispose();
                    image = map;
                }

                MemoryStream ms = new MemoryStream();
                image.Save(ms, ImageFormat.Png);//png格式才能完美解决保存同比例较大图片模糊问题

                Document doc = new Document();
                Aspose.Pdf.Page page = doc.Pages.Add();
                page.PageInfo.Margin.Bottom = 0;//下边距
                page.PageInfo.Margin.Top = 0;//上边距
                page.PageInfo.Margin.Left = 0;//左边距
                page.PageInfo.Margin.Right = 0;//右边距
                // The page is sized in PDF units equal to the pixel dimensions, so with zero
                // margins the image fills the page exactly.
                page.SetPageSize(image.Width, image.Height);//设置pdf页面大小
                page.CropBox = new Aspose.Pdf.Rectangle(0, 0, image.Width, image.Height);
                // The image can be released here because its PNG bytes already sit in the memory
                // stream, which stays open until the document is saved.
                image.Dispose();

                Aspose.Pdf.Image imageBox = new Aspose.Pdf.Image();
                imageBox.ImageStream = ms;
                page.Paragraphs.Add(imageBox);
                // The output name keeps the image's full file name, so "scan.jpg" becomes
                // "scan.jpg.pdf" inside outPath.
                string outFile = string.Format("{0}\\{1}.pdf", outPath, Path.GetFileName(imageList[i]));
                doc.Save(outFile);
                doc.FreeMemory();
                doc.Dispose();
                if (File.Exists(outFile))
                {
                    outList.Add(outFile);
                }
                else
                {
                    outList.Add("");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("({0}){1}，转换失败：{2}", i, imageList[i], ex.Message));
                if (image != null)
                {
                    image.Dispose();
                }
                outList.Add("");
            }
        }
        return outList;
    }
    /// <param name="outPath">pdf输出位置</param>
    /// <param name="imageListFile">image的路径列表文件</param>
    public static int ImageToPdf(string outPath, string imageListFile, string mergeName)
    {
        List<string> imgList = new List<string>();
        if (string.IsNullOrEmpty(imageListFile) || !File.Exists(imageListFile))
        {
            return 0;
        }
        try
        {
            using (FileStream fs = new FileStream(imageListFile, FileMode.Open, FileAccess.Read))
            {
                StreamReader sr = new StreamReader(fs, Encoding.Default);
                string strLine;
                // Each line of the list file, read with the system default encoding, is taken as
                // one image path, blank lines included.
                while (sr.Peek() != -1)
                {
                    strLine = sr.ReadLine();
                    imgList.Add(strLine);
                }
                sr.Close();
                fs.Close();
            }
            string fileOutDir = outPath;
            // When a merge name is given, single-page PDFs go to a fresh temp folder instead of
            // outPath, and only the merged file ends up in outPath.
            if (!string.IsNullOrEmpty(mergeName))
            {
                fileOutDir = Path.Combine(Path.GetTempPath(), string.Format("{0:N}", Guid.NewGuid()));
                if (!Directory.Exists(fileOutDir))
                {
                    Directory.CreateDirectory(fileOutDir);
                }
            }
            List<string> outList = ImageToPdf(fileOutDir, imgList);
            if (!string.IsNullOrEmpty(mergeName))
            {
                int ret = OperPdf.Merge(string.Format(@"{0}\{1}",outPath, mergeName), outList);
                DirectoryInfo di = new DirectoryInfo(fileOutDir);
                // Deletes the temp folder recursively after the merge, whatever Merge returned.
                di.Delete(true);
                return ret;
            }
            else
            {
                // Without a merge name the result is 1 even when some images failed, because
                // failures only show as empty entries in the list.
                return 1;
            }
        }
        catch (IOException ex)
        {
            System.Console.WriteLine(string.Format("文件读取出错，消息={0},堆栈={1}", ex.Message, ex.StackTrace));
            return 0;
        }
    }
}
