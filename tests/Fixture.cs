using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ELBETO.UniversalProgrammer.Base;
using ElbetoGlobal.Smartcard;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ELBETO.UniversalProgrammer.Tests
{
    /// <summary>
    /// Starts the library as the example does, over a fresh copy of the example's data folder and
    /// a fresh simulated encoder.
    /// </summary>
    public abstract class Fixture : IDisposable
    {
        protected const string READER = "Encoder 1";
        protected const string ENGINE = "800000E60300A1B2C3D4";
        protected readonly string DataFolder;
        protected readonly IDataManager DataManager;

        protected Fixture()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "up-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
            foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data")))
                File.Copy(file, Path.Combine(DataFolder, Path.GetFileName(file)));
            SimulatedEncoder.StateFile = Path.Combine(DataFolder, "SimulatedEncoder.xml");
            DataManager = Example.Program.Start(DataFolder);
        }

        public void Dispose()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                form.Dispose();
            Directory.Delete(DataFolder, true);
        }

        /// <summary>
        /// Runs act on the first visible form of type T from the message loop of the dialog that
        /// the code under test shows next (ShowDialog or a message box).
        /// </summary>
        protected static void WhenShown<T>(Action<T> act, Func<T, bool> match = null) where T : Form
        {
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && (match == null || match(f)));
                if (form != null)
                {
                    timer.Dispose();
                    act(form);
                }
            };
            timer.Start();
        }

        /// <summary>
        /// A private field of a screen, as a user would reach the control.
        /// </summary>
        protected static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(owner);
        }
    }
}
