/*
 * These tests drive the port form that Program.Main shows, reading what it shows from the per-test
 * registry file and checking whether it starts the reboot program. The constructor writes a shell
 * script named reboot.exe into the test folder and puts that folder first on PATH, and Dispose
 * undoes this. Open shows a new form. PressSet clicks Set and answers the question it raises.
 * Rebooted polls for the mark file that the script creates.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using SendToCOM;
using Xunit;

namespace SetCOM.Tests
{
    /// <summary>
    /// The form as Program.Main creates it, shown under Xvfb, with a reboot.exe of the test's own
    /// first on PATH that leaves a mark when started.
    /// </summary>
    public class FormTests : RegistryFile
    {
        /// <summary>
        /// This is read when the instance is built, before the constructor prepends Folder, so
        /// Dispose can restore the earlier PATH.
        /// </summary>
        private readonly string path = Environment.GetEnvironmentVariable("PATH");
        private readonly string mark;

        public FormTests()
        {
            string reboot = Path.Combine(Folder, "reboot.exe");
            mark = Path.Combine(Folder, "rebooted");
            // The script only touches the mark file, so starting it leaves proof on disk even
            // though its name ends in .exe.
            File.WriteAllText(reboot, "#!/bin/sh\ntouch '" + mark + "'\n");
            // The script needs execute permission to start at all, and waiting ensures it has that
            // before any test runs.
            Process.Start("chmod", "+x " + reboot).WaitForExit();
            // Putting Folder first means this reboot.exe is found before any other on the PATH.
            Environment.SetEnvironmentVariable("PATH", Folder + ":" + path);
        }

        public override void Dispose()
        {
            // PATH is restored before base.Dispose deletes the folder it points into.
            Environment.SetEnvironmentVariable("PATH", path);
            base.Dispose();
        }

        private static Form Open()
        {
            Form form = new frmSendToCOM();
            form.Show();
            // This handles pending messages from showing the form before the test reads its
            // controls.
            Application.DoEvents();
            return form;
        }

        private static ComboBox Box(Form form)
        {
            // The search includes nested controls, and indexing [0] throws if no cmbPort exists.
            return (ComboBox)form.Controls.Find("cmbPort", true)[0];
        }

        /// <summary>
        /// Presses Set; a timer started before the click answers the question.
        /// </summary>
        private static void PressSet(Form form, DialogResult answer)
        {
            // The click blocks while its question is open, so only the timer's ticks, running
            // inside that wait, can answer it by setting DialogResult on the first other open
            // form.
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += delegate
                {
                    foreach (Form open in Application.OpenForms)
                        if (open != form)
                        {
                            // Stopping first means the answer is given only once.
                            timer.Stop();
                            open.DialogResult = answer;
                            break;
                        }
                };
                timer.Start();
                ((Button)form.Controls.Find("btOpenCOM", true)[0]).PerformClick();
            }
        }

        private bool Rebooted(int waitMilliseconds)
        {
            // Polls every 100 ms. For example, 1000 allows at most 10 sleeps before the final
            // check.
            for (int waited = 0; !File.Exists(mark) && waited < waitMilliseconds; waited += 100)
                Thread.Sleep(100);
            return File.Exists(mark);
        }

        [Fact]
        public void OpeningShowsTheStoredPortOrABlankBox()
        {
            // Each test has a fresh registry file with no ComPort, so the box starts blank.
            using (Form form = Open())
                Assert.Equal("", Box(form).Text);
            CReg.UtilRegistry.SetValue(Key, "ComPort", "COM4:");
            using (Form form = Open())
                Assert.Equal("COM4:", Box(form).Text);
        }

        [Fact]
        public void SetAnsweredNoStoresThePortWithoutReboot()
        {
            string port = "";
            using (Form form = Open())
            {
                Box(form).Text = "COM7:";
                PressSet(form, DialogResult.No);
            }
            // The value is read back after the form is disposed, showing that Set stored it.
            Assert.True(CReg.UtilRegistry.GetValue(Key, "ComPort", ref port));
            Assert.Equal("COM7:", port);
            // A full second gives a started script time to leave its mark.
            Assert.False(Rebooted(1000));
        }

        [Fact]
        public void SetAnsweredYesStartsReboot()
        {
            using (Form form = Open())
                PressSet(form, DialogResult.Yes);
            Assert.True(Rebooted(10000));
        }
    }
}
