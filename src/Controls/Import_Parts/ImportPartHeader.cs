using System.Windows.Controls;

namespace ExamCreator.Controls.Import_Parts
{
    /// <summary>
    /// Shows a document of an imported part read-only; its Document (FlowDocument) is bound in
    /// the XAML that places it.
    /// </summary>
    public class ImportPartHeader : FlowDocumentScrollViewer
    {
    }
}
