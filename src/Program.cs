/*
 * Starts the CUDA splitter, runs the main form, and stops the splitter's workers once the form
 * closes.
 */
using System;
using System.Windows.Forms;
using System.IO;
using PdbConvertor.Cuda;

namespace PdbConvertor
{
    static class Program
    {
        /// <summary>
        /// Hlavní vstupní bod pro aplikaci.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Passes the executable's folder; the workers start here, before any window opens.
            CudaSplitter.InitInstance(Path.GetDirectoryName(Application.ExecutablePath));
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);            
            Application.Run(new Form1());
            CudaSplitter.DestroyInstance();
        }
    }
}
