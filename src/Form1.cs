using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PdbConvertor.Core;
using PdbConvertor.Cuda;

namespace PdbConvertor
{
    /// <summary>
    /// Main window: takes dropped or opened files and converts each batch on a background thread;
    /// TextDoc, WordDoc and PdbDoc report back through doProgress and setText.
    /// </summary>
    public partial class Form1 : Form
    {
        public static Form1 instance;

        public Form1()
        {
            InitializeComponent();
            instance = this;

            comboBoxFormat.Items.AddRange(Checks.podporovaneExtenze);
            comboBoxFormat.SelectedItem = "pdb";
            // PdbDoc decodes record by record, so a single-byte code page is the working default.
            foreach (EncodingInfo ei in Encoding.GetEncodings())
            {
                comboBoxEncoding.Items.Add(ei);
                if (ei.CodePage == 1250)
                    comboBoxEncoding.SelectedItem = ei;
            }
            openFileDialog1.Filter = "Supported files|*." + string.Join(";*.", Checks.podporovaneExtenze);

            int zarizeni = CudaSplitter.Instance.MaxZarizeni;
            if (zarizeni > 0)
            {
                numericUpDownGpu.Maximum = zarizeni;
                numericUpDownGpu.Value = CudaSplitter.Instance.PouzitychZarizeni;
            }
            else
                setText(CudaSplitter.Instance.statusNote ?? "No CUDA device found");
            nastavCuda();
        }

        /// <summary>
        /// The GPU path always writes compressed records, so CUDA is offered only with Compress.
        /// </summary>
        private void nastavCuda()
        {
            bool jeZarizeni = CudaSplitter.Instance.MaxZarizeni > 0;
            checkBoxCuda.Enabled = jeZarizeni && checkBoxCompress.Checked;
            numericUpDownGpu.Enabled = jeZarizeni;
        }

        private void checkBoxCompress_CheckedChanged(object sender, EventArgs e)
        {
            nastavCuda();
        }

        private void numericUpDownGpu_ValueChanged(object sender, EventArgs e)
        {
            CudaSplitter.Instance.PouzitychZarizeni = (int)numericUpDownGpu.Value;
        }

        public void doProgress()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(doProgress));
                return;
            }
            if (progressBar1.Value >= progressBar1.Maximum)
                progressBar1.Value = 0;
            else
                progressBar1.Value++;
        }

        public void setText(string s)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(setText), s);
                return;
            }
            labelStatus.Text = s;
        }

        private void buttonOpen_Click(object sender, EventArgs e)
        {
            if (openFileDialog1.ShowDialog(this) == DialogResult.OK)
                prijmiSoubory(openFileDialog1.FileNames);
        }

        internal void Form1_DragEnter(object sender, DragEventArgs e)
        {
            string[] soubory = Checks.getFileNamesFromDrop(e.Data.GetData(DataFormats.FileDrop));
            e.Effect = Array.Exists(soubory, Checks.prijmaSoubor) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        internal void Form1_DragDrop(object sender, DragEventArgs e)
        {
            prijmiSoubory(Checks.getFileNamesFromDrop(e.Data.GetData(DataFormats.FileDrop)));
        }

        /// <summary>
        /// Takes the options as they are now and converts the accepted files on a thread of their
        /// own; returns that thread, or null when no file was accepted.
        /// </summary>
        internal Thread prijmiSoubory(string[] soubory)
        {
            List<string> prijate = new List<string>();
            foreach (string f in soubory)
            {
                if (Checks.prijmaSoubor(f))
                    prijate.Add(f);
                else
                    setText("Skipped " + f + ": unsupported file type");
            }
            if (prijate.Count == 0)
                return null;

            string cil = (string)comboBoxFormat.SelectedItem;
            Encoding encoding = ((EncodingInfo)comboBoxEncoding.SelectedItem).GetEncoding();
            bool compressed = checkBoxCompress.Checked;
            bool useCuda = checkBoxCuda.Enabled && checkBoxCuda.Checked;
            int vlakna = (int)numericUpDownThreads.Value;

            Thread t = new Thread(() => preved(prijate, cil, encoding, compressed, useCuda, vlakna));
            // Closing the window never waits for a batch.
            t.IsBackground = true;
            t.Start();
            return t;
        }

        /// <summary>
        /// Reads each file by its extension and writes it next to the source with the target
        /// extension; a failed file is reported and the batch goes on.
        /// </summary>
        private void preved(List<string> soubory, string cil, Encoding encoding, bool compressed, bool useCuda, int vlakna)
        {
            foreach (string f in soubory)
            {
                try
                {
                    string s;
                    string ext = Path.GetExtension(f).ToLower();
                    if (ext == ".txt")
                        s = TextDoc.readFromFile(f, encoding, true);
                    else if (ext == ".docx")
                        s = WordDoc.readText(f, true);
                    else
                        s = new PdbDoc(f, encoding, this).readFromFile();

                    string vystup = Path.ChangeExtension(f, cil);
                    if (cil == "txt")
                        TextDoc.convertText(s, vystup, encoding, true);
                    else if (cil == "docx")
                        WordDoc.convertText(s, vystup, true);
                    else
                        new PdbDoc(this, vlakna, encoding).convertText(s, vystup, compressed, useCuda);
                    setText("Written " + vystup);
                }
                catch (SilentException)
                {
                }
                catch (Exception ex)
                {
                    MessageBox.Show(f + ": " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
    }
}
