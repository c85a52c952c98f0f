/*
 * Drives a hidden Excel instance through late-bound COM reflection to load or create a workbook,
 * keep each sheet's cell formulas in memory, and save or publish the workbook in other formats; it
 * can also send an HTML file by SMTP or show it as an Outlook mail item. The constructor starts
 * Excel and reads its major version. OpenXls or NewXlsFile must then load a workbook and fill
 * Sheets and Cells as parallel arrays before any conversion runs. Each conversion first writes the
 * in-memory cell arrays back into the sheets' used ranges, then calls SaveAs or PublishObjects.
 * Status goes to ReturnCode, and Dispose closes the workbook, quits Excel and releases the COM
 * references.
 */
namespace EvbeVex.Databeam
{
  using System;
  using System.Reflection;
  using System.Runtime.InteropServices;
  using System.Security.Permissions;
  using System.IO;
  using System.Web.Mail;

  /// <summary>
  /// Excel Interop
  /// </summary>
  public class Excel : IDisposable
  {
    #region Fields
    /// <summary>
    /// Size ceiling in bytes. OpenXls refuses any file of 102400 bytes or more. The two mail
    /// methods use half of it, 51200, so a 60000-byte HTML file is rejected there with code 1.
    /// </summary>
    private const int filelength = 102400;
    /// <summary>
    /// Fixed notice text. The single-sheet HTML export passes it as the page title.
    /// </summary>
    private const string trialtext = "Please visit site http:\\\\www.evbevex.com \nto download the Databeam Excel .Net component";
    /// <summary>
    /// Major version string taken from Excel's Version property, for example "12" from "12.0". The
    /// version branches parse it with Convert.ToInt32 before choosing how many arguments to pass to
    /// Open or SaveAs.
    /// </summary>
    private string _Version;
    /// <summary>
    /// Status of the last operation: 0 success; 1 size limit, open or add failure; 2 save, publish,
    /// send or version failure; 3 sheet-name read failure; 4 cell read failure; 100 no Excel
    /// instance or no workbook.
    /// </summary>
    private int _ReturnCode;
    /// <summary>
    /// Holds the last exception caught by any method. Each catch overwrites it, so only the most
    /// recent failure is kept.
    /// </summary>
    private Exception _Except;
    /// <summary>
    /// Sheet names in workbook order. Index 0 is COM sheet 1, and the loops that write cells back
    /// run over this array's length.
    /// </summary>
    private string[] _Sheets;
    /// <summary>
    /// One cell array per sheet, parallel to _Sheets. A null entry means that sheet is skipped when
    /// cells are written back before a save or publish.
    /// </summary>
    private Array[] _Cells;

    private bool _IsExcelInstalled;
    private bool _CreateFilesFolder;
    private bool _UpdateLinksOnSave;

    /// <summary>
    /// Set to Type.Missing and passed wherever an optional COM argument should take Excel's own
    /// default.
    /// </summary>
    private object unknown;
    /// <summary>
    /// COM type resolved from the Excel ProgID. It stays null when Excel is not registered, and
    /// every conversion guard checks it.
    /// </summary>
    private Type excelApp;  //Excel Applications

    /// <summary>
    /// Root Excel Application object. Every workbook call goes through it, and Dispose quits and
    /// releases it.
    /// </summary>
    private object objExcelApp;
    /// <summary>
    /// Workbooks collection of the running instance, used to add or open the single workbook this
    /// class works on.
    /// </summary>
    private object objWorkBooks;
    /// <summary>
    /// The one workbook currently loaded. Opening or creating another one closes this first without
    /// saving. Conversions require it to be non-null.
    /// </summary>
    private object objBook;
    #endregion

    #region Properties

    #region Read-Only

    /// <summary>
    /// Major version as text. It is empty when Excel was not found, and the conversion methods then
    /// fail when they parse it.
    /// </summary>
    public string Version
    {
      get { return _Version; }
    }

    /// <summary>
    /// Code set by the most recent operation. Read it after NewXlsFile and OpenXls too, because
    /// they can return 0 while this holds 3 or 4.
    /// </summary>
    public int ReturnCode
    {
      get { return _ReturnCode; }
    }

    /// <summary>
    /// True only after the Excel COM type resolved and an instance was created in the constructor.
    /// </summary>
    public bool IsExcelInstalled
    {
      get { return _IsExcelInstalled; }
    }

    #endregion

    #region Read-Write

    /// <summary>
    /// Sheet names filled by OpenXls or NewXlsFile. Replacing the array changes how many sheets the
    /// write-back loops visit, because they use its length.
    /// </summary>
    public string[] Sheets
    {
      get { return _Sheets; }
      set { _Sheets = value; }
    }

    /// <summary>
    /// Per-sheet 2-D arrays of R1C1 formulas or values. Callers may edit them between loading and
    /// converting. On write-back each sheet's used range is resized to the array's dimensions
    /// before it is assigned.
    /// </summary>
    public Array[] Cells
    {
      get { return _Cells; }
      set { _Cells = value; }
    }

    /// <summary>
    /// Passed to the workbook's WebOptions.OrganizeInFolder before each HTML publish. It decides
    /// whether supporting files go into a separate folder.
    /// </summary>
    public bool CreateFilesFolder
    {
      get { return _CreateFilesFolder; }
      set { _CreateFilesFolder = value; }
    }

    public bool UpdateLinksOnSave
    {
      // Passed to Excel's DefaultWebOptions.UpdateLinksOnSave before each HTML publish. It
      // defaults to true.
      get { return _UpdateLinksOnSave; }
      set { _UpdateLinksOnSave = value; }
    }

    #endregion
    #endregion

    #region Constructor & Destructor

    /// <summary>
    /// Starts a hidden Excel instance at once. Check IsExcelInstalled or ReturnCode afterwards,
    /// because a missing Excel does not throw here.
    /// </summary>
    public Excel(string RegKey)
    {
      OfficeApplicationsInit(RegKey);
    }

    /// <summary>
    /// Runs Dispose from the finalizer when the caller never disposed, so the COM objects and the
    /// Excel process can still be let go.
    /// </summary>
    ~Excel()
    {
      Dispose();
    }

    #region IDisposable Members

    /// <summary>
    /// Shuts down in a fixed order: close the workbook, quit Excel, then release each COM reference
    /// and force collection. Exceptions are stored in _Except, never thrown.
    /// </summary>
    public void Dispose()
    {
      if (objExcelApp!=null || excelApp!=null)
      {
        try
        {
          // Close is invoked with three null arguments, so no explicit save choice is passed.
          if (objBook != null)
            objBook.GetType().InvokeMember("Close", BindingFlags.InvokeMethod, null, objBook, new Object[3]);
          
          // Quit is called before the references are released so that the Excel process is told to
          // end while the Application object is still valid.
          objExcelApp.GetType().InvokeMember("Quit", BindingFlags.InvokeMethod, null, objExcelApp, null);
        }
        catch (Exception ex)
        {
          _Except = ex;
        }

        // Release is kept in its own try so that a failed Close or Quit still lets the references
        // go.
        try
        {
          if (objBook != null)
          {
            // ReleaseComObject drops the runtime wrapper's reference to the workbook. Nulling the
            // field stops later calls from using the released wrapper.
            Marshal.ReleaseComObject(objBook);
            objBook = null;
          }
          
          Marshal.ReleaseComObject(objWorkBooks);
          objWorkBooks = null;

          Marshal.ReleaseComObject(objExcelApp);
          objExcelApp = null;

          // Collect, wait for finalizers, then collect again. Any wrappers still unreleased are
          // finalized, which frees the last references that keep Excel running.
          GC.Collect();
          GC.WaitForPendingFinalizers();
          GC.Collect();
        }
        catch (Exception ex)
        {
          _Except = ex;
        }
      }
    }
    #endregion
    #endregion

    #region Private
    /// <summary>
    /// Resets state, looks up Excel by ProgID, creates a hidden instance, caches its Workbooks
    /// collection, and derives the major version.
    /// </summary>
    private void OfficeApplicationsInit(string RegistrationKey)
    {
      // Defaults before detection: no sheets loaded, no supporting-files folder, and links updated
      // on save.
      _ReturnCode = 0;
      _Sheets = null;

      _IsExcelInstalled = false;
      _CreateFilesFolder = false;
      _UpdateLinksOnSave = true;
      
      // Cached once so that every Open and SaveAs argument list can pass "not supplied" for its
      // optional parameters.
      unknown = Type.Missing;

      //Initialize Excel for automation
      excelApp = Type.GetTypeFromProgID("Excel.Application");
      // With no registered Excel the method stops with code 1 and creates no COM objects.
      // Conversion methods then return 100 through their null guards.
      if (excelApp==null)
      {
        _ReturnCode = 1;
        _IsExcelInstalled = false;
        return;
      }

      // Creates an Excel process through COM activation.
      objExcelApp = Activator.CreateInstance(excelApp);

      // The instance runs hidden, and with alerts off Excel takes its default answer to prompts
      // instead of waiting for a user. For example, SaveAs overwrites an existing file.
      objExcelApp.GetType().InvokeMember("Visible", BindingFlags.SetProperty, null, objExcelApp, new Object[] {false});
      objExcelApp.GetType().InvokeMember("DisplayAlerts", BindingFlags.SetProperty, null, objExcelApp, new Object[] {false});

      // The Workbooks collection is fetched once here and reused by NewXlsFile and OpenXls.
      objWorkBooks = objExcelApp.GetType().InvokeMember("Workbooks", BindingFlags.GetProperty, null, objExcelApp, null);
      objBook = null;
      
      _IsExcelInstalled = true;

      _Version = "";

      //Read the major version of the installed Excel
      if (_ReturnCode==0)
      {
        string Version = null;

        if (_IsExcelInstalled)
          Version = objExcelApp.GetType().InvokeMember("Version", BindingFlags.GetProperty, null, objExcelApp, null).ToString();

        // Keeps only the part before the first dot, for example "11.0" becomes "11". An empty
        // result sets code 2.
        _Version = Version.Split(new char[1] {'.'})[0];
        if (_Version=="")
          _ReturnCode = 2;
      }
    }
    #endregion

    #region Public

    /// <summary>
    /// Adds a blank workbook and records its sheet names. The first sheet gets an empty Rows by
    /// Columns string array, and any other sheets get null so later writes skip them.
    /// </summary>
    public int NewXlsFile(int Columns, int Rows)
    {
      _ReturnCode = 0;
      
      // Either dimension above 10 is refused with code 1. For example, 10 by 10 passes but 11 rows
      // fails before Excel is touched.
      if (Columns>10 || Rows>10)
      {
        _ReturnCode = 1;
        return 1;
      }

      if (objExcelApp!=null && excelApp!=null)
      {
        // A workbook that is already loaded is closed first. The first Close argument, false,
        // discards its unsaved changes.
        if (objBook != null)
        {
          try
          {
            // If Close throws, the old reference stays in objBook, and the Add below replaces it.
            objBook.GetType().InvokeMember("Close", BindingFlags.InvokeMethod, null, objBook, new Object[] {false, null, null});
            objBook = null;
          }
          catch (Exception ex)
          {
            _Except = ex;
          }
        }

        try
        {
          // Failure to add a workbook ends the call with code 1 and leaves _Sheets and _Cells as
          // they were.
          objBook = objWorkBooks.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, objWorkBooks, null);
        }
        catch (Exception ex)
        {
          _Except = ex;
          _ReturnCode = 1;
          return 1;
        }

        //Get Worksheets count and Worksheets names
        try
        {
          string[] Sheets = null;

          // Sets the application-wide default sheet count for new workbooks. The count read below
          // comes from the book already added.
          objExcelApp.GetType().InvokeMember("SheetsInNewWorkbook", BindingFlags.SetProperty, null, objExcelApp, new Object[] {1});
          object objSheets = objBook.GetType().InvokeMember("Sheets", BindingFlags.GetProperty, null, objBook, null);
          
          Int32 SheetCount = (Int32) objSheets.GetType().InvokeMember("Count", BindingFlags.GetProperty, null, objSheets, null);
          Sheets = new string[SheetCount];

          // COM sheet indexes are 1-based, so element i of Sheets is read from sheet i+1. Each
          // sheet wrapper is released right after its name is read.
          for (int i = 0; i < SheetCount; i++)
          {
            object objSheet = objBook.GetType().InvokeMember("Sheets", BindingFlags.GetProperty, null, objBook, new Object[] {i+1});
            Sheets[i] = (string) objSheet.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, objSheet, null);

            System.Runtime.InteropServices.Marshal.ReleaseComObject(objSheet);
            objSheet = null;
          }
          
          System.Runtime.InteropServices.Marshal.ReleaseComObject(objSheets);
          objSheets = null;

          // _Sheets is replaced only after every name has been read. On failure it keeps its
          // previous value and the code becomes 3.
          _Sheets = Sheets;
        }
        catch (Exception ex)
        {
          _Except = ex;
          _ReturnCode = 3;
        }

        // One slot per sheet. The slots stay null except the first, which marks the other sheets
        // as having nothing to write back.
        _Cells = new Array[_Sheets.Length];

        //Creating a new XLS file with specified Columns and Rows <= 10
        try
        {
          // A 0-based string array indexed [row, column]. For example, NewXlsFile(3, 2) gives 2
          // rows and 3 columns.
          _Cells[0] = Array.CreateInstance(typeof(String), Rows, Columns);

          for (int i=0; i<Columns; i++)
          {
            for (int j=0; j<Rows; j++)
            {
              // SetValue takes row j then column i, matching the array's [Rows, Columns] shape.
              // Every cell starts as an empty string.
              _Cells[0].SetValue(String.Empty, j, i);
            }
          }
        }
        catch  (Exception ex)
        {
          _Except = ex;
          _ReturnCode = 4;
        }
        // Returns 0 even when sheet names or cells failed. The failure code 3 or 4 is left in
        // ReturnCode.
        return 0;
      }
      _ReturnCode = 100;
      return 100;
    }
    
    /// <summary>
    /// Opens a workbook file under the size ceiling, records its sheet names, and reads each
    /// sheet's used-range formulas into Cells for later conversions.
    /// </summary>
    public int OpenXls(string fileXls)
    {
      _ReturnCode = 0;

      // FileInfo.Length throws when the file does not exist. That exception is not caught here and
      // reaches the caller.
      FileInfo finfo = new System.IO.FileInfo(fileXls);
      
      // For example, a 102400-byte file is rejected with code 1, while 102399 bytes is allowed.
      if (finfo.Length >= filelength)
      {
        _ReturnCode = 1;
        return 1;
      }

      if (objExcelApp!=null && excelApp!=null)
      {
        if (objBook != null)
        {
          try
          {
            // Closing without saving keeps the previous workbook's in-memory edits out of its
            // file.
            objBook.GetType().InvokeMember("Close", BindingFlags.InvokeMethod, null, objBook, new Object[] {false, null, null});
            objBook = null;
          }
          catch (Exception ex)
          {
            _Except = ex;
          }
        }

        try
        {
          // Workbooks.Open takes 13 parameters in major version 9 and 15 in later versions. In
          // both lists the third, ReadOnly, is false and the seventh, IgnoreReadOnlyRecommended,
          // is true.
          if (Convert.ToInt32(Version) <= 9)
            objBook = objWorkBooks.GetType().InvokeMember("Open", BindingFlags.InvokeMethod, null, objWorkBooks, new Object[] {fileXls, unknown, false, unknown, unknown, unknown, true, unknown, unknown, unknown, unknown, unknown, unknown});
          else
            objBook = objWorkBooks.GetType().InvokeMember("Open", BindingFlags.InvokeMethod, null, objWorkBooks, new Object[] {fileXls, unknown, false, unknown, unknown, unknown, true, unknown, unknown, unknown, unknown, unknown, unknown, unknown, unknown});
        }
        catch (Exception ex)
        {
          // Any open failure, such as a bad path or an unreadable format, ends with code 1.
          _Except = ex;
          _ReturnCode = 1;
          return 1;
        }

        //Get Worksheets count and Worksheets names
        try
        {
          string[] Sheets = null;

          object objSheets = objBook.GetType().InvokeMember("Sheets", BindingFlags.GetProperty, null, objBook, null);
          
          Int32 SheetCount = (Int32) objSheets.GetType().InvokeMember("Count", BindingFlags.GetProperty, null, objSheets, null);
          Sheets = new string[SheetCount];

          for (int i = 0; i < SheetCount; i++)
          {
            object objSheet = objBook.GetType().InvokeMember("Sheets", BindingFlags.GetProperty, null, objBook, new Object[] {i+1});
            // Names are cast to string, so each entry of Sheets holds the sheet's tab name in
            // workbook order.
            Sheets[i] = (string) objSheet.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, objSheet, null);

            System.Runtime.InteropServices.Marshal.ReleaseComObject(objSheet);
            objSheet = null;
          }
          
          System.Runtime.InteropServices.Marshal.ReleaseComObject(objSheets);
          objSheets = null;

          // On failure _Sheets keeps its previous value, possibly another workbook's names, and
          // the code is 3.
          _Sheets = Sheets;
        }
        catch (Exception ex)
        {
          _Except = ex;
          _ReturnCode = 3;
        }

        // Sized from _Sheets, so _Cells and _Sheets stay the same length.
        _Cells = new Array[_Sheets.Length];

        //Get Worksheets Cells content
        try
        {
          // Walks sheets 1 to N, selects each one, and stores its used-range FormulaR1C1 in slot
          // i-1.
          for (int i = 1; i <= _Sheets.Length; i++)
          {
            object objSheet = objBook.GetType().InvokeMember("Sheets", BindingFlags.GetProperty, null, objBook, new Object[] {i});
            // Makes this sheet the selected one before its used range is read.
            objSheet.GetType().InvokeMember("Select", BindingFlags.GetProperty, null, objSheet, null);

            object objRange = objSheet.GetType().InvokeMember("UsedRange", BindingFlags.InvokeMethod, null, objSheet, null);
            
            //0-based Array
            try
            {
              // A multi-cell range yields a 1-based 2-D array of formulas, or of values where a
              // cell holds no formula. The cast keeps it as an Array.
              _Cells[i-1] = (Array) objRange.GetType().InvokeMember("FormulaR1C1", BindingFlags.GetProperty, null, objRange, null);
            }
            catch
            {
              // If the property value is not an Array, as for a single-cell used range, the cast
              // throws. The slot becomes null, so that sheet is not written back later.
              _Cells[i-1] = null;
            }

            // Range and sheet wrappers are released on every pass so that no references pile up
            // for the duration of the loop.
            System.Runtime.InteropServices.Marshal.ReleaseComObject(objRange);
            objRange = null;

            System.Runtime.InteropServices.Marshal.ReleaseComObject(objSheet);
            objSheet = null;
          }
        }
        catch (Exception ex)
        {
          _Except = ex;
          _ReturnCode = 4;
        }
        // As in NewXlsFile, a cell read failure leaves code 4 in ReturnCode while the method
        // returns 0.
        return 0;
      }
      _ReturnCode = 100;
      return 100;
    }
    
    /// <summary>
    /// Goes through OpenXls, so the same size ceiling and the same argument lists apply.
    /// </summary>
    public int OpenXlsx(string fileXlsx)
    {
    
      return OpenXls(fileXlsx);
    }

    /// <summary>
    /// Writes every non-null cell array back into its sheet, applies the web options, then
    /// publishes the whole workbook as static HTML to fileHtml.
    /// </summary>
    public int XlsToHtml(string fileHtml)
    {
      _ReturnCode = 0;

      if (objBook!=null && objExcelApp!=null && excelApp!=null)
      {
        // Loops over all sheets in order. A sheet whose slot is null keeps Excel's current
        // contents.
        for (int s = 1; s <= _Sheets.Length; s++)
        {
          if (_Cells[s-1] != null)
          {
            object objSheet = objBook.GetType().InvokeMember("Sheets", BindingFlags.GetProperty, null, objBook, new Object[] {s});
            objSheet.GetType().InvokeMember("Select", BindingFlags.GetProperty, null, objSheet, null);

            object objUsedRange = objSheet.GetType().InvokeMember("UsedRange", BindingFlags.InvokeMethod, null, objSheet, null);
            // Resizes the used range to the array's shape before assigning, so they match exactly.
            // For example, a 3 by 4 array sets Resize(3, 4) from the used range's top-left cell.
            object objRange = objUsedRange.GetType().InvokeMember("Resize", BindingFlags.GetProperty, null, objUsedRange, new Object[] {_Cells[s-1].GetLength(0), _Cells[s-1].GetLength(1)});
            
            //1-based Array
            objRange.GetType().InvokeMember("FormulaR1C1", BindingFlags.SetProperty, null, objRange, new Object[] {_Cells[s -1]});

            // Each sheet's range, used range and sheet wrappers are released before the next sheet
            // is visited.
            System.Runtime.InteropServices.Marshal.ReleaseComObject(objRange);
            objRange = null;

            System.Runtime.InteropServices.Marshal.ReleaseComObject(objUsedRange);
            objUsedRange = null;

            System.Runtime.InteropServices.Marshal.ReleaseComObject(objSheet);
            objSheet = null;
          }
        }

        try
        {
          // Options are set on the workbook and on the application defaults just before the
          // publish, so the current property values apply to this export.
          object objOptions = objBook.GetType().InvokeMember("WebOptions", BindingFlags.GetProperty, null, objBook, null);
          objOptions.GetType().InvokeMember("OrganizeInFolder", BindingFlags.SetProperty, null, objOptions, new Object[] {_CreateFilesFolder});

          object objDefaultOpt = objExcelApp.GetType().InvokeMember("DefaultWebOptions", BindingFlags.GetProperty, null, objExcelApp, null);
          objDefaultOpt.GetType().InvokeMember("UpdateLinksOnSave", BindingFlags.SetProperty, null, objDefaultOpt, new Object[] {_UpdateLinksOnSave});

          System.Runtime.InteropServices.Marshal.ReleaseComObject(objDefaultOpt);
          objDefaultOpt = null;

          System.Runtime.InteropServices.Marshal.ReleaseComObject(objOptions);
          objOptions = null;

          // Named values for PublishObjects.Add: a source type of 0 publishes the whole workbook,
          // and an HTML type of 0 gives static output.
          const int xlSourceWorkbook=0;
          const int xlHtmlStatic=0;

          // Arguments in PublishObjects.Add order: source type, file name, sheet, source, HTML
          // type, div ID and title. Sheet, source and title are null for a whole-workbook publish.
          object[] PublishArgs = {xlSourceWorkbook,
                                  fileHtml,
                                  null,
                                  null,
                                  xlHtmlStatic,
                                  "evbevex",
                                  null};

          object objPublish = objBook.GetType().InvokeMember("PublishObjects", BindingFlags.GetProperty, null, objBook, null);
          
          // Add creates the publish definition inside the workbook, and Publish(true) writes the
          // file.
          object objPublishObject = objPublish.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, objPublish, PublishArgs);
          objPublishObject.GetType().InvokeMember("Publish", BindingFlags.InvokeMethod, null, objPublishObject, new Object[] {true});

          System.Runtime.InteropServices.Marshal.ReleaseComObject(objPublishObject);
          objPublishObject = null;

          System.Runtime.InteropServices.Marshal.ReleaseComObject(objPublish);
          objPublish = null;
        }
        catch (Exception ex)
        {
          // A failure in options or publishing returns 2. The cell write-back above has already
          // changed the workbook.
          _Except = ex;
          _ReturnCode = 2;
          return 2;
        }
        return 0;
      }
      _ReturnCode = 100;
      return 100;
    }
    
    /// <summary>
    /// Publishes one 1-based sheet as static HTML. Its cells are written back first when its slot
    /// is not null, and its name is used as the publish source.
    /// </summary>
    public int XlsToHtml(int SheetIndex, string Title, string fileHtml)
    {
      _ReturnCode = 0;

      if (objBook!=null && objExcelApp!=null && excelApp!=null)
      {
        // Stays empty when the slot is null, because the name is read only inside the write-back
        // branch.
        String SheetName = ""; //1-based index

        // SheetIndex is 1-based and indexes _Cells directly. Zero or a value past the sheet count
        // throws outside any try.
        if (_Cells[SheetIndex-1] != null)
        {
          object objSheet = objBook.GetType().InvokeMember("Sheets", BindingFlags.GetProperty, null, objBook, new Object[] {SheetIndex});
          objSheet.GetType().InvokeMember("Select", BindingFlags.GetProperty, null, objSheet, null);

          // The tab name read here becomes the sheet argument of PublishObjects.Add.
          SheetName = objSheet.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, objSheet, null).ToString();
          object objUsedRange = objSheet.GetType().InvokeMember("UsedRange", BindingFlags.InvokeMethod, null, objSheet, null);
          object objRange = objUsedRange.GetType().InvokeMember("Resize", BindingFlags.GetProperty, null, objUsedRange, new Object[] {_Cells[SheetIndex-1].GetLength(0), _Cells[SheetIndex-1].GetLength(1)});
          
          //1-based Array
          objRange.GetType().InvokeMember("FormulaR1C1", BindingFlags.SetProperty, null, objRange, new Object[] {_Cells[SheetIndex-1]});

          System.Runtime.InteropServices.Marshal.ReleaseComObject(objRange);
          objRange = null;

          System.Runtime.InteropServices.Marshal.ReleaseComObject(objUsedRange);
          objUsedRange = null;

          System.Runtime.InteropServices.Marshal.ReleaseComObject(objSheet);
          objSheet = null;
        }

        try
        {
          object objOptions = objBook.GetType().InvokeMember("WebOptions", BindingFlags.GetProperty, null, objBook, null);
          objOptions.GetType().InvokeMember("OrganizeInFolder", BindingFlags.SetProperty, null, objOptions, new Object[] {_CreateFilesFolder});

          object objDefaultOpt = objExcelApp.GetType().InvokeMember("DefaultWebOptions", BindingFlags.GetProperty, null, objExcelApp, null);
          objDefaultOpt.GetType().InvokeMember("UpdateLinksOnSave", BindingFlags.SetProperty, null, objDefaultOpt, new Object[] {_UpdateLinksOnSave});

          System.Runtime.InteropServices.Marshal.ReleaseComObject(objDefaultOpt);
          objDefaultOpt = null;

          System.Runtime.InteropServices.Marshal.ReleaseComObject(objOptions);
          objOptions = null;

          // The title published is the fixed notice text, whatever value the caller passed in
          // Title.
          Title = trialtext;

          // A source type of 1 publishes a single sheet named by SheetName, and an HTML type of 0
          // gives static output.
          const int xlSourceSheet=1;
          const int xlHtmlStatic=0;

          object[] PublishArgs = {xlSourceSheet,
                                  fileHtml,
                                  SheetName,
                                  null,
                                  xlHtmlStatic,
                                  "evbevex",
                                  Title};

          object objPublish = objBook.GetType().InvokeMember("PublishObjects", BindingFlags.GetProperty, null, objBook, null);
          
          object objPublishObject = objPublish.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, objPublish, PublishArgs);
          objPublishObject.GetType().InvokeMember("Publish", BindingFlags.InvokeMethod, null, objPublishObject, new Object[] {true});

          System.Runtime.InteropServices.Marshal.ReleaseComObject(objPublishObject);
          objPublishObject = null;
          
          System.Runtime.InteropServices.Marshal.ReleaseComObject(objPublish);
          objPublish = null;
        }
        catch (Exception ex)
        {
          _Except = ex;
          _ReturnCode = 2;
          return 2;
        }
        return 0;
      }
      _ReturnCode = 100;
      return 100;
    }
    
    /// <summary>
    /// Writes the sheet's cells back when present, then saves the whole workbook with SaveAs in
    /// Windows text format at fileTxt.
    /// </summary>
    public int XlsToTxt(int SheetIndex, string fileTxt)
    {
      _ReturnCode = 0;

      if (objBook!=null && objExcelApp!=null && excelApp!=null)
      {
        // The 1-based index is checked only through this array access. A null slot skips both the
        // write-back and the Select.
        if (_Cells[SheetIndex-1] != null)
        {
          object objSheet = objBook.GetType().InvokeMember("Sheets", BindingFlags.GetProperty, null, objBook, new Object[] {SheetIndex});
          // With a text format Excel saves the active sheet, and this Select is what makes
          // SheetIndex active when its cells are present.
          objSheet.GetType().InvokeMember("Select", BindingFlags.GetProperty, null, objSheet, null);

          object objUsedRange = objSheet.GetType().InvokeMember("UsedRange", BindingFlags.InvokeMethod, null, objSheet, null);
          object objRange = objUsedRange.GetType().InvokeMember("Resize", BindingFlags.GetProperty, null, objUsedRange, new Object[] {_Cells[SheetIndex-1].GetLength(0), _Cells[SheetIndex-1].GetLength(1)});
          
          //1-based Array
          objRange.GetType().InvokeMember("FormulaR1C1", BindingFlags.SetProperty, null, objRange, new Object[] {_Cells[SheetIndex-1]});

          System.Runtime.InteropServices.Marshal.ReleaseComObject(objRange);
          objRange = null;

          System.Runtime.InteropServices.Marshal.ReleaseComObject(objUsedRange);
          objUsedRange = null;

          System.Runtime.InteropServices.Marshal.ReleaseComObject(objSheet);
          objSheet = null;
        }

        try
        {
          // SaveAs values: 20 is the Windows text file format, and 1 leaves the workbook's access
          // mode unchanged.
          const int xlNoChange    = 1;
          const int xlTextWindows = 20;

          // SaveAs takes 11 parameters in major version 9 and 12 afterwards. The branches differ
          // only in list length, with the format in slot 2 and the access mode in slot 7.
          if (Convert.ToInt32(Version) <= 9)
          {
            object[] args = new object[] { 
                                           fileTxt, 
                                           xlTextWindows, 
                                           unknown, 
                                           unknown, 
                                           unknown, 
                                           unknown,
                                           xlNoChange,
                                           unknown, 
                                           unknown, 
                                           unknown, 
                                           unknown};

            // With alerts off, an existing file at fileTxt is overwritten without a prompt.
            objBook.GetType().InvokeMember("SaveAs", BindingFlags.InvokeMethod, null, objBook, args);
          }
          else if (Convert.ToInt32(Version) <= 10)
          {
            object[] args = new object[] { 
                                           fileTxt, 
                                           xlTextWindows, 
                                           unknown, 
                                           unknown, 
                                           unknown, 
                                           unknown,
                                           xlNoChange,
                                           unknown, 
                                           unknown, 
                                           unknown, 
                                           unknown,
                                           unknown};

            objBook.GetType().InvokeMember("SaveAs", BindingFlags.InvokeMethod, null, objBook, args);
          }
          else if (Convert.ToInt32(Version) <= 11)
          {
            object[] args = new object[] { 
                                           fileTxt, 
                                           xlTextWindows, 
                                           unknown, 
                                           unknown, 
                                           unknown, 
                                           unknown,
                                           xlNoChange,
                                           unknown, 
                                           unknown, 
                                           unknown, 
                                           unknown,
                                           unknown};

            objBook.GetType().InvokeMember("SaveAs", BindingFlags.InvokeMethod, null, objBook, args);
          }
          else
          {
            //New file formats: Excel.XlFileFormat
            object[] args = new object[] { 
                                           fileTxt, 
                                           xlTextWindows, 
                                           unknown, 
                                           unknown, 
                                           unknown, 
                                           unknown,
                                           xlNoChange,
                                           unknown, 
                                           unknown, 
                                           unknown, 
                                           unknown,
                                           unknown};

            objBook.GetType().InvokeMember("SaveAs", BindingFlags.InvokeMethod, null, objBook, args);
          }
        }
        catch (Exception ex)
        {
          // Any SaveAs failure, or a Version that Convert.ToInt32 cannot parse, returns 2.
          _Except = ex;
          _ReturnCode = 2;
          return 2;
        }
        return 0;
      }
      _ReturnCode = 100;
      return 100;
    }
    
    /// <summary>
    /// Same steps as XlsToTxt, but SaveAs writes CSV, which also covers only the active sheet.
    /// </summary>
    public int XlsToCsv(int SheetIndex, string fileCsv)
    {
      _ReturnCode = 0;

      if (objBook!=null && objExcelApp!=null && excelApp!=null)
      {
        if (_Cells[SheetIndex-1] != null)
        {
          object objSheet = objBook.GetType().InvokeMember("Sheets", BindingFlags.GetProperty, null, objBook, new Object[] {SheetIndex});
          objSheet.GetType().InvokeMember("Select", BindingFlags.GetProperty, null, objSheet, null);

          object objUsedRange = objSheet.GetType().InvokeMember("UsedRange", BindingFlags.InvokeMethod, null, objSheet, null);
          object objRange = objUsedRange.GetType().InvokeMember("Resize", BindingFlags.GetProperty, null, objUsedRange, new Object[] {_Cells[SheetIndex-1].GetLength(0), _Cells[SheetIndex-1].GetLength(1)});
          
          //1-based Array
          objRange.GetType().InvokeMember("FormulaR1C1", BindingFlags.SetProperty, null, objRange, new Object[] {_Cells[SheetIndex-1]});

          System.Runtime.InteropServices.Marshal.ReleaseComObject(objRange);
          objRange = null;

          System.Runtime.InteropServices.Marshal.ReleaseComObject(objUsedRange);
          objUsedRange = null;

          System.Runtime.InteropServices.Marshal.ReleaseComObject(objSheet);
          objSheet = null;
        }

        try
        {
          // Format 6 selects CSV output. Access mode 1 leaves the workbook's access unchanged.
          const int xlNoChange = 1;
          const int xlCSV      = 6;

          // The version split matches XlsToTxt: 11 arguments for major version 9 and 12 for later
          // versions.
          if (Convert.ToInt32(Version) <= 9)
          {
            object[] args = new object[] { 
                                           fileCsv, 
                                           xlCSV, 
                                           unknown, 
                                           unknown, 
                                           unknown, 
                                           unknown,
                                           xlNoChange,
                                           unknown, 
                                           unknown, 
                                           unknown, 
                                           unknown};

            objBook.GetType().InvokeMember("SaveAs", BindingFlags.InvokeMethod, null, objBook, args);
          }
          else if (Convert.ToInt32(Version) <= 10)
          {
            object[] args = new object[] { 
                                           fileCsv, 
                                           xlCSV, 
                                           unknown, 
                                           unknown, 
                                           unknown, 
                                           unknown,
                                           xlNoChange,
                                           unknown, 
                                           unknown, 
                                           unknown, 
                                           unknown,
                                           unknown};

            objBook.GetType().InvokeMember("SaveAs", BindingFlags.InvokeMethod, null, objBook, args);
          }
          else if (Convert.ToInt32(Version) <= 11)
          {
            object[] args = new object[] { 
                                           fileCsv, 
                                           xlCSV, 
                                           unknown, 
                                           unknown, 
                                           unknown, 
                                           unknown,
                                           xlNoChange,
                                           unknown, 
                                           unknown, 
                                           unknown, 
                                           unknown,
                                           unknown};

            objBook.GetType().InvokeMember("SaveAs", BindingFlags.InvokeMethod, null, objBook, args);
          }
          else
          {
            object[] args = new object[] { 
                                           fileCsv, 
                                           xlCSV, 
                                           unknown, 
                                           unknown, 
                                           unknown, 
                                           unknown,
                                           xlNoChange,
                                           unknown, 
                                           unknown, 
                                           unknown, 
                                           unknown,
                                           unknown};

            objBook.GetType().InvokeMember("SaveAs", BindingFlags.InvokeMethod, null, objBook, args);
          }
        }
        catch (Exception ex)
        {
          _Except = ex;
          _ReturnCode = 2;
          return 2;
        }
        return 0;
      }
      _ReturnCode = 100;
      return 100;
    }

    /// <summary>
    /// Same steps as XlsToTxt, with SaveAs writing XML Spreadsheet format to fileXml.
    /// </summary>
    public int XlsToXml(int SheetIndex, string fileXml)
    {
      _ReturnCode = 0;

      if (objBook!=null && objExcelApp!=null && excelApp!=null)
      {
        if (_Cells[SheetIndex-1] != null)
        {
          object objSheet = objBook.GetType().InvokeMember("Sheets", BindingFlags.GetProperty, null, objBook, new Object[] {SheetIndex});
          objSheet.GetType().InvokeMember("Select", BindingFlags.GetProperty, null, objSheet, null);

          object objUsedRange = objSheet.GetType().InvokeMember("UsedRange", BindingFlags.InvokeMethod, null, objSheet, null);
          object objRange = objUsedRange.GetType().InvokeMember("Resize", BindingFlags.GetProperty, null, objUsedRange, new Object[] {_Cells[SheetIndex-1].GetLength(0), _Cells[SheetIndex-1].GetLength(1)});

          //1-based Array
          objRange.GetType().InvokeMember("FormulaR1C1", BindingFlags.SetProperty, null, objRange, new Object[] {_Cells[SheetIndex-1]});

          System.Runtime.InteropServices.Marshal.ReleaseComObject(objRange);
          objRange = null;

          System.Runtime.InteropServices.Marshal.ReleaseComObject(objUsedRange);
          objUsedRange = null;

          System.Runtime.InteropServices.Marshal.ReleaseComObject(objSheet);
          objSheet = null;
        }

        try
        {
          const int xlNoChange          = 1;
          // Format 46 selects the XML Spreadsheet format in SaveAs.
          const int xlXMLSpreadsheet    = 46;

          // The argument lists follow the same 11-versus-12 rule as the other SaveAs calls.
          if (Convert.ToInt32(Version) <= 9)
          {
            object[] args = new object[] {
                                           fileXml, 
                                           xlXMLSpreadsheet, 
                                           unknown, 
                                           unknown, 
                                           unknown, 
                                           unknown,
                                           xlNoChange,
                                           unknown, 
                                           unknown, 
                                           unknown, 
                                           unknown};

            objBook.GetType().InvokeMember("SaveAs", BindingFlags.InvokeMethod, null, objBook, args);
          }
          else if (Convert.ToInt32(Version) <= 10)
          {
            object[] args = new object[] { 
                                           fileXml, 
                                           xlXMLSpreadsheet, 
                                           unknown, 
                                           unknown, 
                                           unknown, 
                                           unknown,
                                           xlNoChange,
                                           unknown, 
                                           unknown, 
                                           unknown, 
                                           unknown,
                                           unknown};

            objBook.GetType().InvokeMember("SaveAs", BindingFlags.InvokeMethod, null, objBook, args);
          }
          else if (Convert.ToInt32(Version) <= 11)
          {
            object[] args = new object[] { 
                                           fileXml, 
                                           xlXMLSpreadsheet, 
                                           unknown, 
                                           unknown, 
                                           unknown, 
                                           unknown,
                                           xlNoChange,
                                           unknown, 
                                           unknown, 
                                           unknown, 
                                           unknown,
                                           unknown};

            objBook.GetType().InvokeMember("SaveAs", BindingFlags.InvokeMethod, null, objBook, args);
          }
          else
          {
            object[] args = new object[] { 
                                           fileXml, 
                                           xlXMLSpreadsheet, 
                                           unknown, 
                                           unknown, 
                                           unknown, 
                                           unknown,
                                           xlNoChange,
                                           unknown, 
                                           unknown, 
                                           unknown, 
                                           unknown,
                                           unknown};

            objBook.GetType().InvokeMember("SaveAs", BindingFlags.InvokeMethod, null, objBook, args);
          }
        }
        catch (Exception ex)
        {
          _Except = ex;
          _ReturnCode = 2;
          return 2;
        }
        return 0;
      }
      _ReturnCode = 100;
      return 100;
    }

    /// <summary>
    /// Writes every non-null sheet back, then saves the workbook as an Open XML workbook. This
    /// needs a major version of 12 or more.
    /// </summary>
    public int XlsToXlsx(string fileXlsx) //Excel 2007
    {
      _ReturnCode = 0;

      if (objBook!=null && objExcelApp!=null && excelApp!=null)
      {
        for (int s = 1; s <= _Sheets.Length; s++)
        {
          if (_Cells[s-1] != null)
          {
            object objSheet = objBook.GetType().InvokeMember("Sheets", BindingFlags.GetProperty, null, objBook, new Object[] {s});
            objSheet.GetType().InvokeMember("Select", BindingFlags.GetProperty, null, objSheet, null);

            object objUsedRange = objSheet.GetType().InvokeMember("UsedRange", BindingFlags.InvokeMethod, null, objSheet, null);
            object objRange = objUsedRange.GetType().InvokeMember("Resize", BindingFlags.GetProperty, null, objUsedRange, new Object[] {_Cells[s-1].GetLength(0), _Cells[s-1].GetLength(1)});
            
            //1-based Array
            objRange.GetType().InvokeMember("FormulaR1C1", BindingFlags.SetProperty, null, objRange, new Object[] {_Cells[s -1]});

            System.Runtime.InteropServices.Marshal.ReleaseComObject(objRange);
            objRange = null;

            System.Runtime.InteropServices.Marshal.ReleaseComObject(objUsedRange);
            objUsedRange = null;

            System.Runtime.InteropServices.Marshal.ReleaseComObject(objSheet);
            objSheet = null;
          }
        }

        try
        {
          // On versions below 12 nothing is saved. The code is set to 2 and returned at the end
          // without throwing.
          if (Convert.ToInt32(Version)  >= 12)
          {
            const int xlNoChange          = 1;
            // Format 51 is the Open XML workbook format. The 12-argument list applies because only
            // version 12 or later reaches here.
            const int xlOpenXMLWorkbook   = 51;

            object[] args = new object[] { 
                                           fileXlsx, 
                                           xlOpenXMLWorkbook, 
                                           unknown, 
                                           unknown, 
                                           unknown, 
                                           unknown,
                                           xlNoChange,
                                           unknown, 
                                           unknown, 
                                           unknown, 
                                           unknown, 
                                           unknown};

            objBook.GetType().InvokeMember("SaveAs", BindingFlags.InvokeMethod, null, objBook, args);
          }
          else
            _ReturnCode = 2;

        }
        catch (Exception ex)
        {
          _Except = ex;
          _ReturnCode = 2;
          return 2;
        }
        // Returns the tracked code, so the version refusal above surfaces as 2.
        return _ReturnCode;
      }
      _ReturnCode = 100;
      return 100;
    }

    /// <summary>
    /// Thin wrapper: the same whole-workbook HTML export as XlsToHtml.
    /// </summary>
    public int XlsxToHtml(string fileHtml) //Excel 2007
    {
      return XlsToHtml(fileHtml);
    }
    
    /// <summary>
    /// Thin wrapper around the single-sheet HTML export, with the same 1-based SheetIndex rule.
    /// </summary>
    public int XlsxToHtml(int SheetIndex, string Title, string fileHtml) //Excel 2007
    {
      return XlsToHtml(SheetIndex, Title, fileHtml);
    }

    /// <summary>
    /// Thin wrapper around XlsToTxt.
    /// </summary>
    public int XlsxToTxt(int SheetIndex, string fileTxt) //Excel 2007
    {
      return XlsToTxt(SheetIndex, fileTxt);
    }

    /// <summary>
    /// Thin wrapper around XlsToCsv.
    /// </summary>
    public int XlsxToCsv(int SheetIndex, string fileCsv) //Excel 2007
    {
      return XlsToCsv(SheetIndex, fileCsv);
    }
    
    /// <summary>
    /// Thin wrapper around XlsToXml.
    /// </summary>
    public int XlsxToXml(int SheetIndex, string fileXml) //Excel 2007
    {
      return XlsToXml(SheetIndex, fileXml);
    }

    /// <summary>
    /// Writes every non-null sheet back, puts a notice in the active cell, then saves as format 56.
    /// This needs a major version of 12 or more.
    /// </summary>
    public int XlsxToXls(string fileXls) //Excel 2007
    {
      _ReturnCode = 0;

      if (objBook!=null && objExcelApp!=null && excelApp!=null)
      {
        for (int s = 1; s <= _Sheets.Length; s++)
        {
          if (_Cells[s-1] != null)
          {
            object objSheet = objBook.GetType().InvokeMember("Sheets", BindingFlags.GetProperty, null, objBook, new Object[] {s});
            objSheet.GetType().InvokeMember("Select", BindingFlags.GetProperty, null, objSheet, null);

            object objUsedRange = objSheet.GetType().InvokeMember("UsedRange", BindingFlags.InvokeMethod, null, objSheet, null);
            object objRange = objUsedRange.GetType().InvokeMember("Resize", BindingFlags.GetProperty, null, objUsedRange, new Object[] {_Cells[s-1].GetLength(0), _Cells[s-1].GetLength(1)});
            
            //1-based Array
            objRange.GetType().InvokeMember("FormulaR1C1", BindingFlags.SetProperty, null, objRange, new Object[] {_Cells[s -1]});

            System.Runtime.InteropServices.Marshal.ReleaseComObject(objRange);
            objRange = null;

            System.Runtime.InteropServices.Marshal.ReleaseComObject(objUsedRange);
            objUsedRange = null;

            System.Runtime.InteropServices.Marshal.ReleaseComObject(objSheet);
            objSheet = null;
          }
        }

        try
        {
          // Overwrites whatever is in the active cell of the selected sheet with a fixed notice.
          // That cell's content is changed in memory and in the saved file.
          object objActiveCell = objExcelApp.GetType().InvokeMember("ActiveCell", BindingFlags.GetProperty, null, objExcelApp, null);
          objActiveCell.GetType().InvokeMember("FormulaR1C1", BindingFlags.SetProperty, null, objActiveCell, new Object[] {"Converted by EvbeVex.Databeam TRIAL Version. \r\nDownload FULL version from http:\\\\www.evbevex.com\r\n"});

          if (Convert.ToInt32(Version)  >= 12) //Excel 2007
          {
            const Int32 xlNoChange          = 1;
            // Format 56 is the binary workbook format used by major version 8 files.
            const Int32 xlExcel8            = 56;

            object[] args = new object[] { 
                                           fileXls, 
                                           xlExcel8, 
                                           unknown, 
                                           unknown, 
                                           unknown, 
                                           unknown,
                                           xlNoChange,
                                           unknown, 
                                           unknown, 
                                           unknown, 
                                           unknown, 
                                           unknown};

            objBook.GetType().InvokeMember("SaveAs", BindingFlags.InvokeMethod, null, objBook, args);
          }
          else
            _ReturnCode = 2;
        }
        catch (Exception ex)
        {
          _Except = ex;
          _ReturnCode = 2;
          return 2;
        }
        return _ReturnCode;
      }
      _ReturnCode = 100;
      return 100;
    }

    /// <summary>
    /// Sends the text of an HTML file as the body of a high-priority message through
    /// System.Web.Mail, with SMTP authentication fields for the server.
    /// </summary>
    public int SendHTMLMail(string FileName, string AddressFrom, string AddressTo, string Subject, string SmtpServerFrom, string UserName, string Password)
    {
      _ReturnCode = 0;

      FileInfo finfo = new System.IO.FileInfo(FileName);
      
      // The limit is half the workbook ceiling, 51200 bytes. A missing file throws from Length
      // before any check.
      if (finfo.Length >= (filelength/2))
      {
        _ReturnCode = 1;
        return 1;
      }

      // The StreamReader constructor throws rather than returning null, so the else branch below
      // does not run after a failed construction.
      StreamReader sr = new StreamReader(FileName);
      if (sr!=null)
      {
        try
        {
          System.Web.Mail.MailMessage oMsg = new System.Web.Mail.MailMessage();

          oMsg.From = AddressFrom;
          oMsg.To = AddressTo;
          oMsg.Subject = Subject;
  
          oMsg.Priority = MailPriority.High;
          oMsg.BodyFormat = MailFormat.Html;
          // The whole file is read into the body, so the file's own HTML markup is what the
          // recipient sees.
          oMsg.Body = sr.ReadToEnd();

          // These CDO configuration fields turn on SMTP authentication and supply the user name
          // and password to the server.
          oMsg.Fields.Add(@"http://schemas.microsoft.com/cdo/configuration/smtpauthenticate", 1);
          oMsg.Fields.Add(@"http://schemas.microsoft.com/cdo/configuration/sendusername", UserName);
          oMsg.Fields.Add(@"http://schemas.microsoft.com/cdo/configuration/sendpassword", Password);

          // SmtpServer is a static property, so the server chosen here applies to every send in
          // the process.
          SmtpMail.SmtpServer = SmtpServerFrom;
          SmtpMail.Send(oMsg);
        }
        catch (Exception Ex)
        {
          _Except = Ex;
          _ReturnCode = 2;
        }
        // The reader is closed on both success and failure, because a send exception is caught
        // above.
        sr.Close();
      }
      else
        _ReturnCode = 1;

      return _ReturnCode;
    }

    /// <summary>
    /// Reads an HTML file and shows it as a new Outlook mail item with recipient and subject filled
    /// in. The item is displayed, not sent.
    /// </summary>
    public int OutlookMail(string FileName, string AddressTo, string Subject)
    {
      _ReturnCode = 0;

      FileInfo finfo = new System.IO.FileInfo(FileName);
      
      // Same 51200-byte limit as SendHTMLMail, with code 1 when it is exceeded.
      if (finfo.Length >= (filelength/2))
      {
        _ReturnCode = 1;
        return 1;
      }

      StreamReader sr = new StreamReader(FileName);
      if (sr!=null)
      {
        try
        {
          // Null when Outlook is not registered. CreateInstance then throws ArgumentNullException,
          // which the catch turns into code 2.
          Type outlook = Type.GetTypeFromProgID("Outlook.Application");

          // Initialize Outlook for automation
          object objOutlook = Activator.CreateInstance(outlook);
            
          // CreateItem is invoked with the numeric item-type argument 0.
          object objMail = objOutlook.GetType().InvokeMember( "CreateItem", BindingFlags.GetProperty, null, objOutlook, new Object[] {0} );

          // Body format and importance are set with the raw numeric values 2 before the content is
          // assigned.
          objMail.GetType().InvokeMember("BodyFormat", BindingFlags.SetProperty, null, objMail, new Object[] {2});   
          objMail.GetType().InvokeMember("Importance", BindingFlags.SetProperty, null, objMail, new Object[] {2});

          objMail.GetType().InvokeMember("To", BindingFlags.SetProperty, null, objMail, new Object[] {AddressTo});   
          objMail.GetType().InvokeMember("Subject", BindingFlags.SetProperty, null, objMail, new Object[] {Subject});   
          // The file's full text becomes the HTML body, so no extra formatting is added.
          objMail.GetType().InvokeMember("HTMLBody", BindingFlags.SetProperty, null, objMail, new Object[] {sr.ReadToEnd()});
   
          // Display is passed one null argument, leaving its optional modal flag at Outlook's
          // default.
          objMail.GetType().InvokeMember( "Display", BindingFlags.InvokeMethod, null, objMail, new Object[1] );

          // Mail and application wrappers are released afterwards. The displayed item remains in
          // Outlook for the user.
          System.Runtime.InteropServices.Marshal.ReleaseComObject(objMail);
          objMail = null;

          System.Runtime.InteropServices.Marshal.ReleaseComObject(objOutlook);
          objOutlook = null;
        }
        catch (Exception Ex)
        {
          _Except = Ex;
          _ReturnCode = 2;
        }
        sr.Close();
      }
      else
        _ReturnCode = 1;

      // Returns 0 once the item is displayed, 1 for an oversized file, and 2 for any automation
      // failure.
      return _ReturnCode;
    }
    #endregion
  }
}
