/*
 * Stand-in for the AgdDocumentViewer library, which cannot be had here: WPF's own DocumentViewer
 * showing the XPS document that OpenDocument is given.
 */
using System.IO;
using System.Windows.Controls;
using System.Windows.Xps.Packaging;

namespace AgdDocumentReader
{
    public class AgdDocumentViewer : DocumentViewer
    {
        public void OpenDocument(string path)
        {
            XpsDocument xps = new XpsDocument(path, FileAccess.Read);
            Document = xps.GetFixedDocumentSequence();
        }
    }
}
