/*
 * Accumulates copies of other FlowDocuments into one owned document by serializing each source to
 * XamlPackage in memory.
 */
using System.Windows;
using System.Windows.Documents;

namespace ExamCreator.DataClass
{
    public class DocumentHolder
    {
        FlowDocument document = new FlowDocument();

        /// <summary>
        /// Seek rewinds the stream because Save leaves its position at the end; loading into the
        /// empty range at ContentEnd appends, so every call adds content rather than replacing it.
        /// </summary>
        public void CopyDocument(FlowDocument source)
        {
            var richTextBoxContent = new TextRange(source.ContentStart, source.ContentEnd);
            using (var stream = new System.IO.MemoryStream())
            {
                richTextBoxContent.Save(stream, DataFormats.XamlPackage);
                stream.Seek(0, System.IO.SeekOrigin.Begin);

                var doc = new TextRange(document.ContentEnd, document.ContentEnd);
                doc.Load(stream, DataFormats.XamlPackage);
            }

        }
        public FlowDocument GetDocument()
        {
            return document;
        }
        ~DocumentHolder()
        {
            document = null;
        }

    }
}
