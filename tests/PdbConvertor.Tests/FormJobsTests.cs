using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PdbConvertor.Cuda;
using Xunit;

// The window, Form1.instance and CudaSplitter.Instance are one per process, as in the program.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PdbConvertor.Tests
{
    /// <summary>
    /// The conversion jobs through the main window, started as Program.Main starts it.
    /// </summary>
    public class FormJobsTests : IDisposable
    {
        static readonly Encoding cp1250 = Encoding.GetEncoding(1250);
        static readonly string[] slova = { "příliš", "žluťoučký", "kůň", "úpěl", "ďábelské", "ódy", "Čechy", "řeka", "šťovík", "a", "the", "Ň", "\n" };

        readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Form1 form;

        public FormJobsTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            closeForm();
            Environment.SetEnvironmentVariable("CUDA_VISIBLE_DEVICES", null);
            Directory.Delete(dir, true);
        }

        void openForm(string cudaDevices)
        {
            Environment.SetEnvironmentVariable("CUDA_VISIBLE_DEVICES", cudaDevices);
            CudaSplitter.InitInstance(dir);
            form = new Form1();
        }

        void closeForm()
        {
            if (form == null)
                return;
            form.Dispose();
            form = null;
            CudaSplitter.DestroyInstance();
        }

        static string czechText(int length)
        {
            Random r = new Random(length);
            StringBuilder sb = new StringBuilder();
            while (sb.Length < length)
                sb.Append(slova[r.Next(slova.Length)]).Append(' ');
            return sb.ToString();
        }

        /// <summary>
        /// Converts one file as a drop does and waits for its batch; an error box would hold the
        /// batch open, so a batch that does not end fails the test.
        /// </summary>
        void convert(string file, string cil)
        {
            form.comboBoxFormat.SelectedItem = cil;
            Thread t = form.prijmiSoubory(new[] { file });
            Assert.True(t.Join(TimeSpan.FromMinutes(1)), "the conversion of " + file + " did not end");
        }

        /// <summary>
        /// Writes the text as kniha.txt in Windows-1250, converts it to the given format, deletes
        /// it, converts back and returns what kniha.txt then holds.
        /// </summary>
        string roundTrip(string text, string via)
        {
            string txt = Path.Combine(dir, "kniha.txt");
            File.WriteAllText(txt, text, cp1250);
            convert(txt, via);
            File.Delete(txt);
            convert(Path.ChangeExtension(txt, via), "txt");
            return File.ReadAllText(txt, cp1250);
        }

        /// <summary>
        /// One thread compresses the records as it splits them; more threads share them out.
        /// </summary>
        [Theory]
        [InlineData(1)]
        [InlineData(3)]
        public void TxtToCompressedPdbAndBack(int vlakna)
        {
            openForm(null);
            form.numericUpDownThreads.Value = vlakna;
            string text = czechText(20000);
            Assert.Equal(text, roundTrip(text, "pdb"));
            Assert.Contains("kniha.txt", form.labelStatus.Text);
        }

        /// <summary>
        /// Accented letters between plain ones, with nothing repeated, are each escaped alone.
        /// </summary>
        [Fact]
        public void TxtWithSparseAccentsToCompressedPdbAndBack()
        {
            openForm(null);
            form.numericUpDownThreads.Value = 1;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < 200; i++)
                sb.Append((char)('a' + i % 26)).Append("áčďéěíňóřšťúůýž"[i % 15]);
            Assert.Equal(sb.ToString(), roundTrip(sb.ToString(), "pdb"));
        }

        [Fact]
        public void TxtToUncompressedPdbAndBack()
        {
            openForm(null);
            form.checkBoxCompress.Checked = false;
            string text = czechText(5000);
            Assert.Equal(text, roundTrip(text, "pdb"));
        }

        [Fact]
        public void TxtToDocxAndBack()
        {
            openForm(null);
            string text = "Příliš žluťoučký kůň\núpěl ďábelské ódy";
            // Every paragraph is read back as a line ending in "\n".
            Assert.Equal(text + "\n", roundTrip(text, "docx"));
        }

        [Fact]
        public void DropKeepsOnlySupportedFileNames()
        {
            openForm(null);
            string doc = Path.Combine(dir, "kniha.doc");
            File.WriteAllText(doc, "text");
            DragEventArgs notNames = new DragEventArgs(new DataObject(DataFormats.FileDrop, 42), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.None);
            DragEventArgs unsupported = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { doc }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.None);
            DragEventArgs supported = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { doc, "B.TXT" }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.None);

            form.Form1_DragEnter(form, notNames);
            form.Form1_DragEnter(form, unsupported);
            form.Form1_DragEnter(form, supported);
            Assert.Equal(DragDropEffects.None, notNames.Effect);
            Assert.Equal(DragDropEffects.None, unsupported.Effect);
            Assert.Equal(DragDropEffects.Copy, supported.Effect);

            form.Form1_DragDrop(form, notNames);
            form.Form1_DragDrop(form, unsupported);
            Assert.Contains("kniha.doc", form.labelStatus.Text);
            Assert.Single(Directory.GetFiles(dir));
        }

        [Fact]
        public void CudaIsOfferedOnlyWithDeviceAndCompress()
        {
            // "-1" hides every device, as an empty value does; .NET cannot set a variable empty.
            openForm("-1");
            Assert.False(form.checkBoxCuda.Enabled);
            Assert.Equal("No CUDA device found", form.labelStatus.Text);
            closeForm();

            openForm("0");
            Assert.True(form.checkBoxCuda.Enabled);
            form.checkBoxCompress.Checked = false;
            Assert.False(form.checkBoxCuda.Enabled);
        }

        [Fact]
        public void TxtToPdbWithCudaAndBack()
        {
            openForm("0");
            form.checkBoxCuda.Checked = true;
            string text = czechText(30000);
            Assert.Equal(text, roundTrip(text, "pdb"));
            Assert.True(new FileInfo(Path.Combine(dir, "kniha.pdb")).Length < cp1250.GetByteCount(text));
        }

        [Fact]
        public void CudaSpreadsLargeTextOverTwoDevicesInOrder()
        {
            openForm("0,1");
            Assert.Equal(2, CudaSplitter.Instance.PouzitychZarizeni);
            form.checkBoxCuda.Checked = true;
            string text = czechText(CudaSplitter.MaxDataSize + 100000);
            Assert.Equal(text, roundTrip(text, "pdb"));
        }
    }
}
