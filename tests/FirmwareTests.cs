/*
 * Drives the firmware tab of Form1 against the simulated board on COM1 at 115200 baud. Each test
 * picks a port and a board, clicks FWupdate and waits for portWorker to go idle, then checks the
 * log, the button text, and the COM1.flash or COM1.usb image written when the port closes. The
 * same button starts an update and, while its text reads Abort updating, aborts it. Mistakes and
 * failed sessions open a message box, which ClosingBoxes closes and reports. The last test runs
 * the program as a separate process with a port and a file on its command line.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ST10Programmer.Tests
{
    public class FirmwareTests : FormTest
    {
        Button FWupdate
        {
            get { return Get<Button>("FWupdate"); }
        }

        /// <summary>
        /// Index 1 of comboFWport is COM1, after the Select Port entry. The board goes through
        /// Choose so that SelectionChangeCommitted fires, which is what FormTests shows setting the
        /// file to Ux_Controller.H86.
        /// </summary>
        void ChooseCom1Controller()
        {
            Get<ComboBox>("comboFWport").SelectedIndex = 1;
            Choose(Get<ComboBox>("comboFWboard"), 1);
        }

        /// <summary>
        /// FWsend keeps the first 4 bytes at 0000 and rewrites the rest of that record, no more.
        /// </summary>
        static readonly byte[] RewrittenStart = { 0x10, 0x11, 0x12, 0x13, 0xFA, 0x01, 0x04, 0x80, 0xFA, 0x01, 0x08, 0x80,
                                                  0xFA, 0x01, 0x0C, 0x80, 0xFF };

        [Fact]
        public void UpdateWritesTheFileToTheFlash()
        {
            ChooseCom1Controller();
            FWupdate.PerformClick();
            // Checked before waiting: the text reads Abort updating while the session runs and
            // goes back to Update firmware once portWorker is idle.
            Assert.Equal("Abort updating", FWupdate.Text);
            UntilIdle();

            string[] log = Log("listFWlog").ToArray();
            Assert.Equal("Flash is updated!", log[log.Length - 2]);
            Assert.StartsWith("Communication is completed! Duration is ", log[log.Length - 1]);
            Assert.Equal("Update firmware", FWupdate.Text);
            // COM1.flash exists because the port closed after the erase. The expected start is 17
            // bytes long, and its last byte, FF, is the fill for unwritten addresses, so the
            // rewrite must end at 0x10.
            AssertFlashHoldsTheSample("COM1.flash", RewrittenStart);
        }

        [Fact]
        public void MistakesOnTheTabShowAMessageAndStartNothing()
        {
            ComboBox board = Get<ComboBox>("comboFWboard");

            Choose(board, 1);
            // No port chosen yet, so comboFWport still shows Select Port.
            Assert.True(ClosingBoxes(FWupdate.PerformClick));            // no port
            Get<ComboBox>("comboFWport").SelectedIndex = 1;
            Choose(board, 0);
            Assert.True(ClosingBoxes(FWupdate.PerformClick));            // no board
            // Index 4 is UF Marker, and its file is absent because the constructor copies only
            // Ux_Controller.H86 into the folder.
            Choose(board, 4);
            Assert.True(ClosingBoxes(FWupdate.PerformClick));            // UF_Marker.H86 is not there

            Assert.False(Get<System.ComponentModel.BackgroundWorker>("portWorker").IsBusy);
            Assert.Equal("Update firmware", FWupdate.Text);
            // The board creates its flash only on the erase command and writes COM1.flash on
            // Close, so no file means no erase reached COM1.
            Assert.False(File.Exists("COM1.flash"));
        }

        [Fact]
        public void UsbFirmwareFollowsTheFlash()
        {
            byte[] image = new byte[1000];
            // A fixed seed gives the same 1000 bytes on every run. Random values include FF, so
            // the exact compare also proves that every address from 0 to 999 was written.
            new Random(7).NextBytes(image);
            File.WriteAllBytes("bulksrc.iic", image);
            Get<CheckBox>("checkBoxUSB").Checked = true;
            ChooseCom1Controller();

            FWupdate.PerformClick();
            UntilIdle();
            Assert.Equal(image, File.ReadAllBytes("COM1.usb"));

            // Deleted so that the check below sees only what the second run writes. The board
            // clears its USB image on each erase and makes a new one only when it accepts a USB
            // header.
            File.Delete("COM1.usb");
            File.WriteAllBytes("bulksrc.iic", new byte[999]);
            FWupdate.PerformClick();
            UntilIdle();
            Assert.Contains("ERROR: bulksrc.iic is not correct file.", Log("listFWlog"));
            Assert.False(File.Exists("COM1.usb"));

            // Over 64 KB the header's length wraps, and the board stops acknowledging; abort ends it.
            File.WriteAllBytes("bulksrc.iic", new byte[0x10000 + 32]);
            // 0x10020 goes out as 20 00, so the board counts only 32 bytes and drops any record
            // longer than what is left.
            FWupdate.PerformClick();
            Until(() => Log("listFWlog").Contains("Writing USB Firmware ... "));
            // A second click on the same button aborts the stalled send.
            FWupdate.PerformClick();
            UntilIdle();
            Assert.Equal("Update firmware", FWupdate.Text);
        }

        [Fact]
        public void AbortEndsTheUpdate()
        {
            ChooseCom1Controller();
            FWupdate.PerformClick();
            // The board answers the erase with 0x4F and then six bytes 150 ms apart, about 900 ms,
            // which leaves time to click before any record is sent.
            Until(() => Log("listFWlog").Contains("Erasing Flash EPROM ..."));

            Assert.Equal("Abort updating", FWupdate.Text);
            FWupdate.PerformClick();
            UntilIdle();

            Assert.DoesNotContain("Flash is updated!", Log("listFWlog"));
            Assert.Equal("Update firmware", FWupdate.Text);
        }

        [Fact]
        public void ClosingDuringAnUpdateCancelsItAndWaits()
        {
            ChooseCom1Controller();
            FWupdate.PerformClick();
            Until(() => Log("listFWlog").Contains("Erasing Flash EPROM ..."));

            // Close returns only after the session ends, so PortFinished already holds. COM1.flash
            // is empty because the erase made an empty flash and no record reached it.
            Form.Close();

            Assert.True(PortFinished);
            Assert.Empty(File.ReadAllBytes("COM1.flash"));
        }

        [Fact]
        public void AFailedSessionIsShownAndDoesNotStopTheNextOne()
        {
            // A file of one data record followed by blank lines; the session on it ends in an
            // error.
            File.WriteAllText("Bad.H86", ":10000000101112131415161718191A1B1C1D1E1F78\r\n\r\n");
            ChooseCom1Controller();
            Get<TextBox>("textFWSelectedFile").Text = "Bad.H86";
            FWupdate.PerformClick();

            // A close waits for this flag while the UI thread is blocked.
            for ( int i = 0 ; !PortFinished && i < 500 ; i++ )
            {
                Thread.Sleep(10);
            }
            Assert.True(PortFinished);
            // The loop above never pumps messages, so the error box can open only now, and
            // UntilIdle therefore runs inside ClosingBoxes.
            Assert.True(ClosingBoxes(UntilIdle));
            Assert.Equal("Update firmware", FWupdate.Text);

            // Choosing the board again sets the file back to Ux_Controller.H86. The run succeeding
            // shows that COM1 was released, since opening a port twice throws.
            Choose(Get<ComboBox>("comboFWboard"), 1);
            FWupdate.PerformClick();
            UntilIdle();

            Assert.Contains("Flash is updated!", Log("listFWlog"));
            AssertFlashHoldsTheSample("COM1.flash", RewrittenStart);
        }

        [Fact]
        public void UnattendedUpdateExitsWhenDone()
        {
            // Two arguments, port then file, make Program start an unattended update; mono runs
            // the built exe from the test's output folder.
            ProcessStartInfo start = new ProcessStartInfo("mono");
            start.Arguments = "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ST10Programmer.exe") + "\" COM1 Ux_Controller.H86";
            // The working folder holds Ux_Controller.H86 and receives COM1.flash.
            start.WorkingDirectory = Folder;
            start.UseShellExecute = false;

            using ( Process program = Process.Start(start) )
            {
                // A program that hangs is killed so it does not outlive the test, and the
                // assertion then fails.
                bool exited = program.WaitForExit(60000);
                if ( !exited )
                {
                    program.Kill();
                }
                Assert.True(exited);
            }
            AssertFlashHoldsTheSample(Path.Combine(Folder, "COM1.flash"), RewrittenStart);
        }
    }
}
