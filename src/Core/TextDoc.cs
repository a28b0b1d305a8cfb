/*
 * Reads a whole file into a string and writes a string to a file in a given encoding. When asked
 * to, each method advances the main form's progress indicator between its steps.
 */
using System.Text;
using System.IO;

namespace PdbConvertor.Core
{
    class TextDoc
    {
        public static string readFromFile(string fileName, Encoding encoding, bool doProgress)
        {
            if (doProgress)
                Form1.instance.doProgress();
            FileStream fs = null;
            string ret = "";
            try
            {
                fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                BinaryReader br = new BinaryReader(fs);
                byte[] txt = br.ReadBytes((int)fs.Length);
                // Conversion stops at the first zero byte, so any text after it is dropped.
                ret = FastAsciiBytesToString.AsciiBytesToString(txt, 0, txt.Length, encoding);
                if (doProgress)
                    Form1.instance.doProgress();
            }
            finally
            {
                // The stream is closed even when reading or decoding throws.
                if (fs != null)
                    fs.Close();
            }
            return ret;
        }

        public static void convertText(string s, string fileName, Encoding encoding, bool doProgress)
        {
            if (doProgress)
                Form1.instance.doProgress();
            FileStream fs = null;
            try
            {
                // FileMode.Create creates a new file or truncates an existing one.
                fs = new FileStream(fileName, FileMode.Create, FileAccess.Write);
                BinaryWriter bw = new BinaryWriter(fs);
                byte[] txt = FastAsciiBytesToString.StringToBytes(s, encoding);
                if (doProgress)
                    Form1.instance.doProgress();
                bw.Write(txt);
                if (doProgress)
                    Form1.instance.doProgress();
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
        }
    }
}
