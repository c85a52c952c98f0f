/*
 * Reports whether Excel is installed and its version, opens the workbook named by the first
 * argument, converts it to the HTML path given second, and exits with the object's ReturnCode.
 */
namespace EvbeVex.Databeam.Example
{
  using System;

  /// <summary>
  /// Opens a workbook and saves it as an HTML page
  /// </summary>
  public class Program
  {
    public static int Main(string[] args)
    {
      // Both paths are required, so fewer than two arguments print usage and exit with 2.
      if (args.Length < 2)
      {
        Console.WriteLine("usage: BOOK PAGE.html");
        return 2;
      }

      using (Excel excel = new Excel(""))
      {
        Console.WriteLine("Excel installed: " + excel.IsExcelInstalled + ", version: " + excel.Version);

        // The conversion runs only when opening returns 0.
        if (excel.OpenXls(args[0]) == 0)
          excel.XlsToHtml(args[1]);

        Console.WriteLine("ReturnCode: " + excel.ReturnCode);
        return excel.ReturnCode;
      }
    }
  }
}
