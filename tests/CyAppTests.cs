/*
 * Runs the CyApp program end to end. Each test starts MDIParent.Main on an STA thread of its own
 * through CyAppRun, whose Idle handler confirms the trial dialog, captures the main window and
 * reads and closes message boxes. Assertions then run on that UI thread by handing lambdas to Ui
 * and Until. Tests prepare registry values, plug-in files and .cyg object files in a per-test temp
 * folder, and open documents through a loader registered for ".tdoc". They check start-up
 * clean-up, toolbars, the status bar, placing from the viewer pipe and crash handling. Dispose
 * stops a run still going, removes the RemoveExpiredPlugIns value and deletes the folder, so each
 * test starts from the same state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Brivelin.CyApp;
using Brivelin.CyCore;
using Brivelin.CyCore.Licensing;
using Brivelin.CyCore.Tools;
using Brivelin.CyDocMan;
using Brivelin.CyMath;
using Brivelin.CyUtil;
using Microsoft.Win32;
using Xunit;
using CyApplication = Brivelin.CyCore.Application;

/// <summary>CyApp as a user starts it: MDIParent.Main on a UI thread of its own, with the plug-ins of bin/PlugIns.</summary>
public class CyAppTests : IDisposable
{
  /// <summary>
  /// Each test instance gets its own folder; the "N" format gives 32 hex digits without hyphens, so
  /// the name is safe in a path.
  /// </summary>
  readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "CyAppTests-" + Guid.NewGuid().ToString("N"))).FullName;
  /// <summary>
  /// Set by Start and left null when a test never starts the program, which Dispose checks.
  /// </summary>
  CyAppRun run;

  CyAppRun Start() { return run = new CyAppRun(); }

  /// <summary>A failed test leaves no program running and no value behind for the next.</summary>
  public void Dispose()
  {
    // Stopping comes first so Main has returned before the registry value and folder it used are
    // removed.
    if (run != null) run.Stop();
    // DeleteValue with false does not throw when the value is absent, as after a test that never
    // set it or a start-up that removed it.
    using (RegistryKey key = Key(RegistryAccess.ApplicationKey)) key.DeleteValue("RemoveExpiredPlugIns", false);
    Directory.Delete(dir, true);
  }

  /// <summary>
  /// Runs Main; at each idle moment the trial dialog is confirmed, the shown main window is handed
  /// to the test and a message box is read and closed, the forms in the order seen.
  /// </summary>
  sealed class CyAppRun
  {
    /// <summary>
    /// The idle handler appends "trial" for the license dialog and "main" once for the main window,
    /// in the order it meets them; tests compare this sequence.
    /// </summary>
    public readonly List<string> Seen = new List<string>();
    public MDIParent Main;
    public string Message;
    /// <summary>
    /// shown is set when the main window is first seen and ended when Main leaves; the constructor
    /// waits for whichever comes first.
    /// </summary>
    readonly ManualResetEvent shown = new ManualResetEvent(false), ended = new ManualResetEvent(false);
    readonly Thread thread;

    public CyAppRun()
    {
      thread = new Thread(() =>
      {
        // Subscribing before Main means idle moments of every message loop Main runs, including
        // the modal loop of the trial dialog, reach OnIdle.
        System.Windows.Forms.Application.Idle += OnIdle;
        // The finally sets ended whether Main returns or throws, so Ended and Stop can tell that
        // the program is over.
        try { MDIParent.Main(new string[0]); }
        finally { System.Windows.Forms.Application.Idle -= OnIdle; ended.Set(); }
      });
      // Windows Forms needs a single-threaded apartment on the thread that runs its message loop.
      thread.SetApartmentState(ApartmentState.STA);
      thread.Start();
      // Waits up to 60 seconds without asserting; a run that neither showed its window nor ended
      // leaves Main null, which Stop then ignores.
      WaitHandle.WaitAny(new WaitHandle[] { shown, ended }, 60000);
    }

    /// <summary>
    /// Runs on the UI thread. Application.Idle is also raised while a modal dialog is running, so
    /// the trial dialog can be answered during its ShowDialog.
    /// </summary>
    void OnIdle(object sender, EventArgs e)
    {
      // Only this run's forms: a crashed run leaves its windows open.
      foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.Visible && !f.InvokeRequired).ToArray())
      {
        // Setting DialogResult on a modal form closes it and makes its ShowDialog return that
        // result.
        if (form is TrialLicenseDialog)
        {
          Seen.Add("trial");
          form.DialogResult = DialogResult.OK;
        }
        else if (form is MDIParent && Main == null)
        {
          // The Main == null test records only the first main window, so "main" enters Seen once.
          Seen.Add("main");
          Main = (MDIParent)form;
          shown.Set();
        }
        else if (form.GetType().Name == "MessageBoxForm")
        {
          // The box's private string fields are read by reflection and joined with newlines; tests
          // only look for a substring, so field order does not matter.
          Message = string.Join("\n", form.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
            .Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(form)));
          form.Close();
        }
      }
    }

    /// <summary>
    /// Invoke runs func synchronously on Main's UI thread and returns its result; Main must already
    /// be set, that is, the window was shown.
    /// </summary>
    public T Ui<T>(Func<T> func) { return (T)Main.Invoke(func); }

    /// <summary>Waits (on the test's thread) until the UI thread sees the condition hold.</summary>
    public bool Until(Func<bool> condition)
    {
      // Checks up to 100 times, sleeping 100 ms after each failed check, so it gives up after
      // about 10 seconds.
      for (int i = 0; i < 100; i++, Thread.Sleep(100))
        if (Ui(condition)) return true;
      return false;
    }

    public void Close()
    {
      // BeginInvoke keeps the test thread from blocking on Close; Ended then waits for Main itself
      // to return.
      Main.BeginInvoke((MethodInvoker)Main.Close);
      Ended();
    }

    /// <summary>
    /// Fails the test when Main has not returned within 60 seconds.
    /// </summary>
    public void Ended() { Assert.True(ended.WaitOne(60000), "Main did not return"); }

    /// <summary>Closes a window still running; a window left by a crash frees its viewer pipe.</summary>
    public void Stop()
    {
      // Nothing runs, and there is no pipe field to reach, when the main window never appeared.
      if (Main == null) return;
      // WaitOne(0) only polls, so Close is called only while Main is still running; the window's
      // private viewer pipe is disposed in either case.
      if (!ended.WaitOne(0)) Close();
      ((IDisposable)typeof(MDIParent).GetField("m_pCADPipe", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Main)).Dispose();
    }
  }

  /// <summary>A document loader as a plug-in registers one: a ".tdoc" file names a .cyg object placed at (1, 2, 0) on one foil.</summary>
  class TestDocumentLoader : IDocumentLoader
  {
    public string Extension { get { return ".tdoc"; } }

    /// <summary>
    /// The file's text is taken as the path of a .cyg object, as OpenDocument writes it; J2 expects
    /// the result as one row: foil, type, file name and position.
    /// </summary>
    public Document LoadDocument(string fileName)
    {
      Document document = new Document(fileName);
      BFoil foil = new BFoil(document, "Ground floor", 0);
      document.AddFoil(foil);
      BMeshObject item = new BMeshObject(document, File.ReadAllText(fileName));
      item.Matrix.PostTranslate(new Vector3(1, 2, 0));
      document.Insert(item, foil, Document.UndoMode.WithoutUndo);
      return document;
    }
  }

  /// <summary>An object file in the framework's .cyg format: a one-triangle mesh, and an info chunk when a type is given.</summary>
  string WriteCyg(string name, int? objectType = null)
  {
    // Kept inside the test folder so Dispose removes it.
    string path = Path.Combine(dir, name);
    using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
    {
      writer.Write("CYG1".ToCharArray());
      // The length 56 equals the bytes written after it: the count 4, nine floats 36, one int 4
      // and three ints 12.
      writer.Write(0x100u); writer.Write(4 + 9 * 4 + 4 + 3 * 4); writer.Write(3);
      // Three vertices: (0, 0, 0), (1, 0, 0) and (0, 1, 0).
      foreach (float f in new float[] { 0, 0, 0, 1, 0, 0, 0, 1, 0 }) writer.Write(f);
      writer.Write(1); writer.Write(0); writer.Write(1); writer.Write(2);
      // Written only when a type is given: a four-byte payload holding objectType.
      if (objectType != null) { writer.Write(0x200u); writer.Write(4); writer.Write(objectType.Value); }
    }
    return path;
  }

  /// <summary>Opens a document as File > Open does, through a registered loader.</summary>
  DocumentView OpenDocument(CyAppRun run)
  {
    // The .tdoc file holds nothing but the path of chair.cyg, which TestDocumentLoader reads back.
    string file = Path.Combine(dir, "house.tdoc");
    File.WriteAllText(file, WriteCyg("chair.cyg"));
    return run.Ui(() =>
    {
      IOManager.IORegistry[CyFileType.AEDocument].Loaders.Add(new TestDocumentLoader());
      run.Main.OpenFile(file);
      // The cast throws if the active MDI child after OpenFile is not a DocumentView.
      return (DocumentView)run.Main.ActiveMdiChild;
    });
  }

  /// <summary>
  /// CreateSubKey opens the key with write access, creating it if absent; callers dispose it.
  /// </summary>
  static RegistryKey Key(string name) { return Registry.CurrentUser.CreateSubKey(name); }

  /// <summary>
  /// Names the strip's items in order, with a "-" suffix for disabled ones, e.g. "ViewPointCombo-"
  /// with no document open. Single throws unless exactly one control has that name.
  /// </summary>
  static string[] Items(Control form, string strip) { return ((ToolStrip)form.Controls.Find(strip, true).Single()).Items.Cast<ToolStripItem>().Select(i => i.Name + (i.Enabled ? "" : "-")).ToArray(); }

  [Fact]
  public void J1_StartUp_RemovesExpiredPlugIns_TrialFirst_MainWindowWithToolbarsStatusBarAndPlugIns()
  {
    // Both paths go into one value separated by ";", as start-up reads it.
    string old1 = Path.Combine(dir, "old1.dll"), old2 = Path.Combine(dir, "old2.dll");
    File.WriteAllText(old1, ""); File.WriteAllText(old2, "");
    using (RegistryKey key = Key(RegistryAccess.ApplicationKey)) key.SetValue("RemoveExpiredPlugIns", old1 + ";" + old2);
    // A file that is not an assembly in bin/PlugIns, expected in the error list as "Broken.dll:
    // ...".
    string broken = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PlugIns", "Broken.dll");
    File.WriteAllText(broken, "not an assembly");
    // The finally deletes the broken file even if start-up fails, so later tests don't load it.
    try { Start(); }
    finally { File.Delete(broken); }

    Assert.False(File.Exists(old1) || File.Exists(old2));
    Assert.Null(RegistryAccess.GetStringRegistryValue("RemoveExpiredPlugIns", null));
    Assert.Equal(new[] { "trial", "main" }, run.Seen);
    run.Ui(() =>
    {
      MDIParent main = run.Main;
      foreach (string toolbar in new[] { "MainMenubar", "Standard", "Window", "What", "How", "View3D", "PlugIn", "Modification", "PlugInMenubar" })
        Assert.Single(main.Controls.Find(toolbar, true));
      Assert.Equal(new[] { "Select", "Tools" }, Items(main, "What"));
      Assert.Equal(new[] { "ViewPointCombo-" }, Items(main, "View3D"));
      Assert.Equal(new[] { "FileOpen" }, Items(main, "Standard"));
      Assert.Equal(new[] { "Message", "X", "Y", "Z" }, main.statusBar.Panels.Select(p => p.Key));
      Assert.Equal(new[] { "ACP import", "SurfaceEditor" }, ((ListBox)main.Controls.Find("listBoxPlugIns", true).Single()).Items.Cast<string>());
      Assert.StartsWith("ACP import\r\nImports ArCon projects", main.Controls.Find("textBoxPlugInDesc", true).Single().Text);
      Assert.StartsWith("Broken.dll: ", ((ListBox)main.Controls.Find("listBoxPlugInsErrors", true).Single()).Items.Cast<string>().Single());
      return 0;
    });
    run.Close();
    // Checked after Main has returned: the plug-in list has been emptied by then.
    Assert.Empty(CyApplication.PlugIns);
  }

  [Fact]
  public void J1_StartUp_FailedDeleteKeepsTheValue_ExpiredTrialEndsBeforeTheMainWindow()
  {
    // locked is a directory, so deleting it as a file fails; the test expects the other entry
    // still removed and the whole value kept as it was.
    string old = Path.Combine(dir, "old.dll"), locked = Directory.CreateDirectory(Path.Combine(dir, "folder")).FullName;
    File.WriteAllText(old, "");
    using (RegistryKey key = Key(RegistryAccess.ApplicationKey)) key.SetValue("RemoveExpiredPlugIns", old + ";" + locked);
    const string trial = @"Software\SevLock\cadvillaProfessionalV3";
    object firstStart;
    using (RegistryKey key = Key(trial))
    {
      firstStart = key.GetValue("FirstStart");
      // A first start six days back, written as yyyy-MM-dd; the test expects the program to end
      // after the trial dialog and before showing its main window.
      key.SetValue("FirstStart", DateTime.Today.AddDays(-6).ToString("yyyy-MM-dd"));
    }
    string kept;
    // Ended asserts that Main returns within 60 seconds.
    try { Start().Ended(); }
    finally
    {
      // The trial record is put back as it was.
      using (RegistryKey key = Key(trial))
        if (firstStart == null) key.DeleteValue("FirstStart"); else key.SetValue("FirstStart", firstStart);
      // Read inside the finally, before Dispose deletes the value.
      kept = RegistryAccess.GetStringRegistryValue("RemoveExpiredPlugIns", null);
    }

    Assert.Equal(new[] { "trial" }, run.Seen);
    Assert.False(File.Exists(old));
    Assert.Equal(old + ";" + locked, kept);
  }

  [Fact]
  public void J2_FileOpen_LoadsThroughTheRegisteredLoader_ShowsTheDocumentInAView()
  {
    Start();
    DocumentView view = OpenDocument(run);

    // With a document open the viewpoint combo turns enabled and the title carries the document
    // name, "house", without extension.
    Assert.True(run.Ui(() =>
      view.Objects.Items.Cast<ListViewItem>().Single().SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).SequenceEqual(new[] { "Ground floor", "BMeshObject", "chair.cyg", "(1, 2, 0)" })
      && Items(run.Main, "View3D").SequenceEqual(new[] { "ViewPointCombo" }) && run.Main.Text == "CyApp - [house]"));
  }

  [Fact]
  public void J3_StatusTextAndCoordinates_AsTheFrameworkReportsThem()
  {
    Start();
    string[] panels = run.Ui(() =>
    {
      // Set through the framework's IMDIParent, as plug-ins reach the window.
      IMDIParent parent = CyApplication.MDIParent;
      parent.StatusText = "Wall 1";
      // Tab-separated text fills X, Y and Z, and the getter returns the same string.
      parent.StatusCoord = "1.0\t2.0\t3.0";
      string filled = parent.StatusCoord;
      // Text without tabs goes to X alone; Y and Z keep 2.0 and 3.0, as the expected "Wall 1|no
      // coordinates|2.0|3.0" shows.
      parent.StatusCoord = "no coordinates";
      string other = string.Join("|", run.Main.statusBar.Panels.Select(p => p.Text));
      // The empty string clears all three coordinate panels and leaves the message, giving "Wall
      // 1|||".
      parent.StatusCoord = "";
      return new[] { filled, other, string.Join("|", run.Main.statusBar.Panels.Select(p => p.Text)) };
    });

    Assert.Equal("1.0\t2.0\t3.0", panels[0]);
    Assert.Equal("Wall 1|no coordinates|2.0|3.0", panels[1]);
    Assert.Equal("Wall 1|||", panels[2]);
  }

  [Fact]
  public void J4_PathWrittenToTheViewerPipe_PutsTheSpecialisedPlacingToolOnTheActiveView()
  {
    Start();
    DocumentView view = OpenDocument(run);
    string lamp = WriteCyg("lamp.cyg", 4); // CygObjectType.Spot

    // Connects to the running window's viewer pipe by name, write only.
    using (NamedPipeClientStream client = new NamedPipeClientStream(".", MDIParent.ViewerPipeName, PipeDirection.Out))
    {
      client.Connect(5000);
      // Disposing the writer flushes the line and closes the pipe; the window handles it on its
      // own schedule, hence Until below.
      using (StreamWriter writer = new StreamWriter(client)) writer.WriteLine(lamp);
    }

    Assert.True(run.Until(() => view.Document.ToolStack.Current is ToolPlaceLight));
    Assert.Equal("Light lamp", run.Ui(() => view.Document.ToolStack.Current.Name));
  }

  [Fact]
  public void J4_PlainObjectPlacesAMeshObject_MissingFileIsDropped()
  {
    Start();
    string chair = WriteCyg("plain.cyg");
    DocumentView view = OpenDocument(run);
    // PostViewerMessage hands the path over as the pipe would, without a client connection.
    run.Ui(() => { run.Main.PostViewerMessage(chair); return 0; });
    Assert.True(run.Until(() => view.Document.ToolStack.Current != null));
    // A path to no file must add no tool, so exactly one tool, the plain placer, stays on the
    // stack.
    run.Ui(() => { run.Main.PostViewerMessage(Path.Combine(dir, "missing.cyg")); return 0; });
    Tool tool = run.Ui(() => view.Document.ToolStack.Tools.Single());

    Assert.Equal(typeof(ToolPlaceObject), tool.GetType());
    Assert.Equal(chair, ((BMeshObject)((ToolPlaceObject)tool).Object).FileName);
  }

  [Fact]
  public void J5_ExceptionOutOfTheMainLoop_SavesOpenDocuments_NamesThem_FinalisesPlugIns()
  {
    Start();
    DocumentView view = OpenDocument(run);
    // Plug-ins are loaded before the crash, so the Empty check below shows that the crash path
    // emptied the list.
    Assert.NotEmpty(CyApplication.PlugIns);
    // Throws once: the window stays open after the crash and must not throw on later paints.
    bool thrown = false;
    // Invalidate makes the status bar paint, and the handler throws on the UI thread out of the
    // main loop; the flag lets only the first paint throw.
    run.Ui(() => { run.Main.statusBar.Paint += delegate { if (!thrown) { thrown = true; throw new InvalidOperationException("painting failed"); } }; run.Main.statusBar.Invalidate(); return 0; });
    run.Ended();

    // The open document is saved beside its file as the document path plus ".saved.txt"; the
    // message box must name that file.
    string saved = Path.Combine(dir, "house.tdoc.saved.txt");
    Assert.Contains("chair.cyg", File.ReadAllText(saved));
    Assert.Contains(saved, run.Message);
    Assert.Empty(CyApplication.PlugIns);
  }
}
