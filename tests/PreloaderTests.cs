/*
 * Drives the preloader tab. The chosen port talks to the board's bootstrap loader at 9600 baud,
 * and Form1 sends a loader and then programs the sample, which is copied in as
 * RS232FlashWriterCtrl.H86. Tests check the log lines in order, the image left in COM1.flash, a
 * port that never answers, and an abort during the erase.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace ST10Programmer.Tests
{
    public class PreloaderTests : FormTest
    {
        Button ButtonUpdate
        {
            get { return Get<Button>("buttonUpdate"); }
        }

        /// <summary>
        /// Board 1 selects RS232FlashWriterCtrl.H86, so the sample is copied under that name. Port
        /// 1 is COM1; port 2 is COM2, which answers nothing.
        /// </summary>
        void ChooseController(int port)
        {
            File.Copy(Sample, "RS232FlashWriterCtrl.H86", true);
            Get<TabControl>("tabControl1").SelectedIndex = 0;
            Get<ComboBox>("comboPort").SelectedIndex = port;
            Choose(Get<ComboBox>("comboBoard"), 1);
        }

        [Fact]
        public void UpdateProgramsTheFileThroughTheBootLoader()
        {
            ChooseController(1);
            ButtonUpdate.PerformClick();
            UntilIdle();

            Assert.Equal(new[] { "Connecting ...", "The device is detected successfully !", "Erasing FLASH ... ",
                                 "Starting FLASH programming ...", "Programming FLASH...", "Communication is completed !" },
                         Log("listLog"));
            // This is the same sample as on the firmware path, but here bytes 4 to 7 repeat the
            // first four instead of holding FA 01 04 80.
            AssertFlashHoldsTheSample("COM1.flash", new byte[] { 0x10, 0x11, 0x12, 0x13, 0x10, 0x11, 0x12, 0x13, 0xFA, 0x01, 0x08, 0x80,
                                                                 0xFA, 0x01, 0x0C, 0x80, 0xFF });
        }

        [Fact]
        public void SilentPortIsReported()
        {
            // COM2 never answers the 00 probe, so the connect step gives up.
            ChooseController(2);
            ButtonUpdate.PerformClick();
            UntilIdle();

            Assert.Equal(new[] { "Connecting ...", "ERROR: Cannot connect the device. Please check the connection and power." },
                         Log("listLog"));
        }

        [Fact]
        public void AbortDuringTheEraseEndsTheUpdate()
        {
            ChooseController(1);
            ButtonUpdate.PerformClick();
            // The loader's 0x43 comes 1000 ms after its 0x52, a window in which the erase message
            // shows and abort can be clicked.
            Until(() => Log("listLog").Contains("Erasing FLASH ... "));

            Assert.Equal("Abort updating", ButtonUpdate.Text);
            // Aborting opens no message box.
            Assert.False(ClosingBoxes(ButtonUpdate.PerformClick));
            UntilIdle();

            Assert.DoesNotContain("Starting FLASH programming ...", Log("listLog"));
            Assert.DoesNotContain("Communication is completed !", Log("listLog"));
            // Empty rather than absent: sending the loader made an empty flash, and closing the
            // port wrote it.
            Assert.Empty(File.ReadAllBytes("COM1.flash"));
            Assert.Equal("Update Preloader firmware", ButtonUpdate.Text);
        }
    }
}
