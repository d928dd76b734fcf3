namespace ST10Programmer
{
    using System;
    using System.Windows.Forms;

    static class Program
    {
        /// <summary>
        /// The command-line arguments; two of them (port and file) start an unattended update.
        /// </summary>
        internal static string[] commandLine = new string[0];

        [STAThread]
        static void Main(string[] args)
        {
            commandLine = args;
            Application.Run(new Form1());
        }
    }
}
