/*
 * Reads the text of a .docx file and writes a string out as a new .docx, one paragraph per line,
 * using the Open XML SDK. Both methods hold the same static lock, so only one of them works on a
 * document at a time across threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using PdbConvertor.Core;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace PdbConvertor.Core
{
    class WordDoc
    {
        public static object workLock = new object();

        public static string readText(string fileName, bool doProgress)
        {
            if (doProgress)
                Form1.instance.setText("Busy - Opening document");
            StringBuilder sb = new StringBuilder();
            lock (workLock)
            {
                // The document is closed even when reading it fails, so its file is not left open.
                using (WordprocessingDocument wordprocessingDocument =
                WordprocessingDocument.Open(fileName, false))
                {
                    IEnumerable<OpenXmlElement> elem = wordprocessingDocument.MainDocumentPart.Document.Body.Elements();
                    int pocet = 0;
                    foreach (OpenXmlElement elem2 in elem)
                    {
                        // Each top-level body element becomes one line. InnerText joins all of the
                        // element's text, so the cells of a table run together with no separators.
                        sb.Append(elem2.InnerText + "\n");
                        pocet += 1;
                        // Progress ticks once for every 1000 elements.
                        if (doProgress && (pocet % 1000 == 0))
                            Form1.instance.doProgress();
                    }
                    wordprocessingDocument.Close();
                }
            }
            return sb.ToString();
        }

        public static void convertText(string s, string fileName, bool doProgress)
        {
            lock (workLock)
            {
                if (doProgress)
                    Form1.instance.doProgress();
                // XML 1.0 does not allow these six control characters in text, so they become
                // spaces; other control characters below 0x20 are left as they are.
                s = s.Replace('\x0C', ' ').Replace('\x1A', ' ').Replace('\x12', ' ').Replace('\x07', ' ').Replace('\x0f', ' ').Replace('\x01', ' ');
                // Each piece between '\n' characters becomes one paragraph, and a '\r' before the
                // '\n' stays in that paragraph's text.
                string[] pg = s.Split('\n');
                WordprocessingDocument wordprocessingDocument = WordprocessingDocument.Create(fileName, WordprocessingDocumentType.Document);
                MainDocumentPart mainDocumentPart = wordprocessingDocument.AddMainDocumentPart();
                using (Stream streamWrite = mainDocumentPart.GetStream())
                {
                    // A minimal document with an empty body is written to the part, so that
                    // mainDocumentPart.Document can load it and take the paragraphs appended
                    // below.
                    byte[] toWrite = new System.Text.UTF8Encoding().GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?> \r\n" +
                        "<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\">\r\n" +
                        "    <w:body></w:body>\r\n" +
                        "</w:document>");
                    streamWrite.Write(toWrite, 0, toWrite.Length);
                    if (doProgress)
                        Form1.instance.doProgress();
                }
                foreach (string st in pg)
                {
                    Text text = new Text(st);
                    Paragraph paragraph = new Paragraph();
                    paragraph.AppendChild<Run>(new Run(text));
                    mainDocumentPart.Document.Body.AppendChild<Paragraph>(paragraph);
                    if (doProgress)
                        Form1.instance.doProgress();
                }
                // Close saves the appended paragraphs to the file.
                wordprocessingDocument.Close();
            }
        }
    }
}
