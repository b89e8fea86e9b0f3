/*
 * Turns page-selection text such as "1,3-5" into page numbers. GetPage is used by the PDF
 * operations and clips to a page count. GetPageList keeps order and duplicates and has no bounds.
 */
using System;
using System.Collections.Generic;
using System.Collections;

class Util
{
    /// <summary>
    /// Reverse ranges count down and one-sided ranges keep their single number. For example
    /// "1,3-5,8-6,-2" gives [1,3,4,5,8,7,6,2]. "0-0" adds nothing. Non-numeric text makes int.Parse
    /// throw to the caller.
    /// </summary>
    public static int[] GetPageList(string pageRange)
    {
        ArrayList list = new ArrayList();
        string[] pageRanges = pageRange.Split(',');
        foreach (string p in pageRanges)
        {
            if (p != "")
            {
                string[] pages = p.Split('-');
                if (pages.Length == 1)
                {
                    if (pages[0] != "")
                    {
                        list.Add(int.Parse(pages[0]));
                    }
                }
                else if (pages.Length > 1)
                {
                    int start = 0;
                    int end = 0;
                    if (pages[0] != "")
                    {
                        start = int.Parse(pages[0]);
                    }

                    if (pages[1] != "")
                    {
                        end = int.Parse(pages[1]);
                    }
                    if (start == 0 || end == 0)
                    {
                        if (start != end)
                        {
                            if (start == 0)
                            {
                                list.Add(end);
                            }
                            else
                            {
                                list.Add(start);
                            }
                        }
                    }
                    else
                    {
                        if (start == end)
                        {
                            list.Add(start);
                        }
                        else if (start < end)
                        {
                            for (int i = start; i <= end; i++)
                            {
                                list.Add(i);
                            }
                        }
                        else
                        {
                            for (int i = start; i >= end; i--)
                            {
                                list.Add(i);
                            }
                        }
                    }
                }
            }
        }
        return (int[])list.ToArray(typeof(int));
    }
    /// <summary>
    /// 获取页码
    /// </summary>
    /// <param name="pageSet"></param>
    /// <param name="count"></param>
    /// <returns></returns>
    public static List<int> GetPage(string pageSet, int count)
    {
        if (string.IsNullOrEmpty(pageSet))
        {
            return null;
        }
        List<int> pageList = new List<int>();
        try
        {
            string[] strArr;
            string[] pageArr = pageSet.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < pageArr.Length; i++)
            {
                if (!pageArr[i].Contains("-"))
                {
                    int value = 0;
                    // A lone number is checked only against count, with no lower bound, while
                    // range values below 1 are skipped.
                    if (int.TryParse(pageArr[i].Trim(), out value))
                    {
                        if ((count == -1 || value <= count) && !pageList.Contains(value))
                        {
                            pageList.Add(value);
                        }
                        continue;
                    }
                }
                
                int begin = 0;
                int end = 0;
                // Text without a dash that is not a number also ends up here. Its split has a
                // single element, so strArr[1] throws and the whole result becomes null.
                strArr = pageArr[i].Split('-');
                int.TryParse(strArr[0], out begin);
                int.TryParse(strArr[1], out end);
                // Reversed bounds are swapped, and a missing side reads as 0. With count 5, "8-3"
                // gives 3,4,5 and "4-" gives 1 through 4.
                if (begin >= end)
                {
                    int temp = begin;
                    begin = end;
                    end = temp;

                }
                for (int j = begin; j <= end; j++)
                {
                    if (j > 0)
                    {
                        if (j <= count || count==-1)
                        {
                            if (!pageList.Contains(j))
                            {
                                pageList.Add(j);
                            }
                        }
                    }
                }
            }
        }
        catch
        {
            return null;
        }
        return pageList;
    }
}
