using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Brivelin.CyApp;
using Brivelin.CyCore;
using Brivelin.CyVisu.Public;
using Application = Brivelin.CyCore.Application;

namespace Brivelin.Tests
{
    /// <summary>Starts the program's parts as Main does once the licence check has passed.</summary>
    static class Program
    {
        public static MDIParent Start()
        {
            IOManager.Initialize();
            Application.Initialize();
            Application.CollectPlugIns();
            Application.RegisterCoreBaseObjectTypes();
            Application.RegisterCoreBaseProperties();
            SceneManager.StartupInitialize();
            MDIParent window = new MDIParent();
            window.Initialize();
            window.Show();
            // A quit that Application.Exit of an earlier start left in Mono's queue ends here, not in a dialog.
            System.Windows.Forms.Application.DoEvents();
            return window;
        }
    }

    /// <summary>
    /// Answers the modal dialogs that open while an action runs. An answer of None leaves the dialog
    /// open: the answer has queued its own work on it (a click that opens another dialog).
    /// </summary>
    static class Ui
    {
        public static T Answer<T>(Func<T> action, Func<Form, DialogResult> answer)
        {
            HashSet<Form> seen = new HashSet<Form>(System.Windows.Forms.Application.OpenForms.Cast<Form>());
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form.Modal && form.Visible && seen.Add(form))
                    {
                        DialogResult result = answer(form);
                        if (result != DialogResult.None)
                        {
                            form.DialogResult = result;
                        }
                    }
                }
            };
            timer.Start();
            try
            {
                return action();
            }
            finally
            {
                timer.Dispose();
            }
        }

        /// <summary>Clicks the button once the answer has returned, then closes the dialog with the result.</summary>
        public static DialogResult ClickThen(Form form, string button, Action after, DialogResult result)
        {
            form.BeginInvoke((MethodInvoker)delegate
            {
                Find<Button>(form, button).PerformClick();
                after();
                form.DialogResult = result;
            });
            return DialogResult.None;
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }
    }
}
