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
            return window;
        }
    }

    /// <summary>Answers the modal dialogs that open while an action runs, one at a time.</summary>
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
                        form.DialogResult = answer(form);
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

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }
    }
}
