/*
 * Runs the Excel wrapper on a machine without Excel or Outlook and asserts both the value each
 * call returns and ReturnCode afterwards. xUnit builds a new instance for each test, so every test
 * gets its own temp folder, which Dispose deletes. Test files are zero-filled bytes of a chosen
 * length, so only their size matters.
 */
namespace EvbeVex.Databeam.Tests
{
  using System;
  using System.IO;
  using Xunit;

  /// <summary>
  /// Runs the real Excel class on a machine without Excel and Outlook
  /// </summary>
  public class ExcelTests : IDisposable
  {
    #region Fields
    private readonly string folder;
    #endregion

    #region Setup

    public ExcelTests()
    {
      // The GUID suffix keeps repeated or parallel runs from sharing a folder.
      folder = Path.Combine(Path.GetTempPath(), "databeam-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(folder);
    }

    public void Dispose()
    {
      // The delete is recursive, so the files the tests made go with the folder.
      Directory.Delete(folder, true);
    }

    private string MakeFile(string name, int length)
    {
      string path = Path.Combine(folder, name);
      // Content is all zero bytes, since only the length matters to the size-limit checks below.
      File.WriteAllBytes(path, new byte[length]);
      return path;
    }

    #endregion

    #region Tests

    [Fact]
    public void WithoutExcelEveryWorkbookCallReturns100AndWritesNothing()
    {
      using (Excel excel = new Excel(""))
      {
        Assert.False(excel.IsExcelInstalled);
        // Before any call, the return code is already 1 rather than 0.
        Assert.Equal(1, excel.ReturnCode);

        string book = MakeFile("book.xls", 16);
        string output = Path.Combine(folder, "out");

        Func<int>[] calls = new Func<int>[]
        {
          delegate { return excel.NewXlsFile(2, 2); },
          delegate { return excel.OpenXls(book); },
          delegate { return excel.OpenXlsx(book); },
          delegate { return excel.XlsToHtml(output); },
          delegate { return excel.XlsToHtml(1, "title", output); },
          delegate { return excel.XlsToTxt(1, output); },
          delegate { return excel.XlsToCsv(1, output); },
          delegate { return excel.XlsToXml(1, output); },
          delegate { return excel.XlsToXlsx(output); },
          delegate { return excel.XlsxToXls(output); },
          delegate { return excel.XlsxToHtml(output); },
          delegate { return excel.XlsxToHtml(1, "title", output); },
          delegate { return excel.XlsxToTxt(1, output); },
          delegate { return excel.XlsxToCsv(1, output); },
          delegate { return excel.XlsxToXml(1, output); }
        };

        // Every call must return 100 and also leave ReturnCode at 100.
        for (int i = 0; i < calls.Length; i++)
        {
          Assert.Equal(100, calls[i]());
          Assert.Equal(100, excel.ReturnCode);
        }
        // None of the conversions may create the output file.
        Assert.False(File.Exists(output));
      }
    }

    [Fact]
    public void TrialLimitsReturn1()
    {
      using (Excel excel = new Excel(""))
      {
        // Eleven rows or eleven columns gets 1, not the 100 seen without Excel, so the size check
        // comes first.
        Assert.Equal(1, excel.NewXlsFile(11, 1));
        Assert.Equal(1, excel.NewXlsFile(1, 11));

        // A file of 102400 bytes gets 1 while 102399 bytes gets 100, so the limit starts at
        // exactly 102400.
        Assert.Equal(1, excel.OpenXls(MakeFile("limit.xls", 102400)));
        Assert.Equal(1, excel.ReturnCode);
        Assert.Equal(100, excel.OpenXls(MakeFile("under.xls", 102399)));

        // An HTML file of 51200 bytes gets 1, ahead of the Outlook check that returns 2 in the
        // next test.
        Assert.Equal(1, excel.OutlookMail(MakeFile("limit.html", 51200), "to@example.com", "subject"));
        Assert.Equal(1, excel.ReturnCode);
      }
    }

    [Fact]
    public void OutlookMailWithoutOutlookReturns2()
    {
      string page = Path.Combine(folder, "page.html");
      File.WriteAllText(page, "<html><body>page</body></html>");

      using (Excel excel = new Excel(""))
      {
        // A small page passes the limit, so the 2 comes from the missing Outlook; the
        // FileShare.None stream below can only open once OutlookMail has released the file.
        Assert.Equal(2, excel.OutlookMail(page, "to@example.com", "subject"));
        Assert.Equal(2, excel.ReturnCode);

        //The page is closed again: it can be opened for writing alone
        using (FileStream stream = new FileStream(page, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
        {
        }
      }
    }

    #endregion
  }
}
