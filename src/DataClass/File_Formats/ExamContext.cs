/*
 * Groups an exam file's path, title and extension with the main window it belongs to.
 */
using ICSharpCode.SharpZipLib.Zip;

namespace ExamCreator.DataClass.File_Formats
{
    public class ExamContext
    {
        #region Properties
        public string FilePath { get; set; }
        public string FileTitle { get; set; }
        public string FileExtension { get; set; }

        public MainWindow Window { get; set; }
        #endregion
    }
}
