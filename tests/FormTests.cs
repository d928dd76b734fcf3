/*
 * Checks Form1's controls without starting any port session. It covers the tab and mode the form
 * starts in, the board and port lists, the file each board selects, and the advanced mode that
 * lists and follows the folder's H86 files. It also checks the port choice shared by the two tabs.
 * Controls are read through their private fields by name, and user actions are raised through the
 * protected On methods that FormTest provides.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace ST10Programmer.Tests
{
    public class FormTests : FormTest
    {
        [Fact]
        public void StartsOnTheFirmwareTabInSimpleMode()
        {
            // The expected label is built from the entry assembly's AssemblyFileVersion, so it
            // follows that attribute and not AssemblyVersion.
            string version = Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyFileVersionAttribute>().Version;

            // Index 1 is the firmware tab; index 0 holds the preloader controls.
            Assert.Equal(1, Get<TabControl>("tabControl1").SelectedIndex);
            // Simple mode: both file lists stay disabled until toolStripAdvanced is clicked.
            Assert.False(Get<ListView>("listFWfiles").Enabled);
            Assert.False(Get<ListView>("listFiles").Enabled);
            Assert.Equal(new[] { "Select Board", "Ux-Series Controller", "U-Series Marker", "UM Marker", "UF Marker" },
                         Get<ComboBox>("comboFWboard").Items.Cast<string>());
            Assert.Equal(new[] { "Select Board", "Ux Controller", "Ux Marker" }, Get<ComboBox>("comboBoard").Items.Cast<string>());
            // Nothing is selected yet, so the port combo shows its Select Port entry.
            Assert.Equal("Select Port", Get<ComboBox>("comboFWport").Text);
            Assert.Equal(" ver " + version, Get<ToolStripStatusLabel>("toolStripStatusVersion").Text);
        }

        [Fact]
        public void ChoosingABoardSelectsItsFile()
        {
            ComboBox     fwBoard = Get<ComboBox>("comboFWboard");
            ComboBox     board   = Get<ComboBox>("comboBoard");
            TextBox      fwFile  = Get<TextBox>("textFWSelectedFile");
            TextBox      file    = Get<TextBox>("textSelectedFile");
            string[]     fwFiles = { "Please select a board", "Ux_Controller.H86", "U10_Marker.H86", "UM_Marker.H86", "UF_Marker.H86" };
            string[]     files   = { "Please select a board", "RS232FlashWriterCtrl.H86", "RS232FlashWriterMrkr.H86" };

            // Walking from the last index down makes every choice a change and ends on index 0,
            // which must put the prompt text back.
            for ( int i = fwFiles.Length - 1 ; i >= 0 ; i-- )
            {
                Choose(fwBoard, i);
                Assert.Equal(fwFiles[i], fwFile.Text);
            }

            // The preloader combo is tried while its own tab is shown.
            Get<TabControl>("tabControl1").SelectedIndex = 0;
            for ( int i = files.Length - 1 ; i >= 0 ; i-- )
            {
                Choose(board, i);
                Assert.Equal(files[i], file.Text);
            }
        }

        [Fact]
        public void AdvancedModeListsTheH86FilesOfTheFolder()
        {
            ListView fwFiles = Get<ListView>("listFWfiles");
            ToolStripButton advanced = Get<ToolStripButton>("toolStripAdvanced");

            // One click enables both lists, and a second click at the end disables them again.
            advanced.PerformClick();
            Assert.True(fwFiles.Enabled);
            Assert.True(Get<ListView>("listFiles").Enabled);

            // The list follows the folder: a file that is created or deleted appears or vanishes
            // within 3 seconds, keyed by its name.
            File.WriteAllText("New.H86", "");
            Until(() => fwFiles.Items.ContainsKey("New.H86"), 3);
            // Selecting an item in advanced mode puts its name in textFWSelectedFile.
            fwFiles.Items["New.H86"].Selected = true;
            Assert.Equal("New.H86", Get<TextBox>("textFWSelectedFile").Text);

            File.Delete("New.H86");
            Until(() => !fwFiles.Items.ContainsKey("New.H86"), 3);
            // Removing one file leaves the others listed.
            Assert.True(fwFiles.Items.ContainsKey("Ux_Controller.H86"));

            advanced.PerformClick();
            Assert.False(fwFiles.Enabled);
            Assert.False(Get<ListView>("listFiles").Enabled);
        }

        [Fact]
        public void PortListsRefreshAndFollowEachOther()
        {
            ComboBox     fwPort = Get<ComboBox>("comboFWport");
            ComboBox     port   = Get<ComboBox>("comboPort");
            TabControl   tabs   = Get<TabControl>("tabControl1");
            string[]     ports  = { "Select Port", "COM1", "COM2" };

            // Both lists hold Select Port followed by the names that GetPortNames returns.
            Assert.Equal(ports, fwPort.Items.Cast<string>());
            Assert.Equal(ports, port.Items.Cast<string>());

            fwPort.SelectedIndex = 2;
            // Opening the drop-down lists the ports again but keeps COM2 chosen.
            Raise(fwPort, "OnDropDown");
            Assert.Equal(ports, fwPort.Items.Cast<string>());
            Assert.Equal("COM2", fwPort.Text);

            // The port chosen on one tab shows on the other tab's combo after switching tabs, in
            // either direction.
            tabs.SelectedIndex = 0;
            Assert.Equal("COM2", port.Text);

            port.SelectedIndex = 1;
            Raise(port, "OnDropDown");
            Assert.Equal("COM1", port.Text);
            tabs.SelectedIndex = 1;
            Assert.Equal("COM1", fwPort.Text);
        }
    }
}
