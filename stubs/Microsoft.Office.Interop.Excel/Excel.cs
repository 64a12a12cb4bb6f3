// Stand-in for the Excel interop types Health.cs and SMART.cs call. Excel is a host program and is
// not rebuilt: creating an Application fails as on a PC without Excel (class not registered), so
// the exports take their CSV path.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1
    }

    [ComImport, Guid("000208D5-0000-0000-C000-000000000046"), CoClass(typeof(ApplicationClass))]
    public interface Application
    {
        bool Visible { get; set; }
        bool DisplayAlerts { get; set; }
        Workbooks Workbooks { get; }
        void Quit();
    }

    /// <summary>
    /// What "new Application()" creates: a PC without Excel has no class registered for it.
    /// </summary>
    public class ApplicationClass : Application
    {
        public ApplicationClass()
        {
            throw new COMException("Class not registered (Excel is not installed)", unchecked((int)0x80040154));
        }

        public bool Visible { get; set; }
        public bool DisplayAlerts { get; set; }
        public Workbooks Workbooks { get { return null; } }
        public void Quit()
        {
        }
    }

    public interface Workbooks
    {
        Workbook Add(object Template = null);
    }

    public interface _Workbook
    {
        Sheets Worksheets { get; }
        void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended, object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage, object TextVisualLayout, object Local);
        void Close(object SaveChanges, object Filename, object RouteWorkbook);
    }

    public interface Workbook : _Workbook
    {
    }

    public interface Sheets
    {
        object this[object Index] { get; }
    }

    public interface _Worksheet
    {
        string Name { get; set; }
        Range Cells { get; }
    }

    public interface Worksheet : _Worksheet
    {
    }

    public interface Range
    {
        object this[object RowIndex, object ColumnIndex] { get; set; }
    }
}
