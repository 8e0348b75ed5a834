/*
 * Tests the launcher window by writing a startup.txt into a fixed util folder, building and
 * showing Form1, then driving its controls and checking both the widgets and the rewritten file.
 * Open must run before each test touches the form, since it lays out the folder, clears the old
 * log and copies gf_fix.exe. Loader runs are observed only through lines in gf_fix.log, which
 * LoaderStarts waits for by pumping window messages. Dispose releases the single form a test
 * creates.
 */
namespace AndroidStarter.Tests
{
  using System;
  using System.IO;
  using System.Threading;
  using System.Windows.Forms;
  using Xunit;

  // Drives the real launcher window as a user does. Each test lays out the program's own folder
  // \Storage Card\ANDROID\util\ with its startup.txt and the stand-in loader from stubs/util.
  public class Form1Tests : IDisposable
  {
    const String UtilDir = "\\Storage Card\\ANDROID\\util\\";
    const String Log = UtilDir + "gf_fix.log";
    Form1 form;

    public void Dispose ()
    {
      if (form != null)
        form.Dispose ();
    }

    void Open (String startup)
    {
      Directory.CreateDirectory (UtilDir);
      File.WriteAllText (UtilDir + "startup.txt", startup);
      // Deleting a missing file does not throw, and clearing the log here keeps one test's loader
      // runs from counting in the next.
      File.Delete (Log);
      String root = AppDomain.CurrentDomain.BaseDirectory;
      // Walks up from the test binaries one parent folder at a time until a folder holding stubs
      // is found.
      while (!Directory.Exists (Path.Combine (root, "stubs")))
        root = Path.GetDirectoryName (root.TrimEnd (Path.DirectorySeparatorChar));
      // File.Copy keeps the stub's run bit, which Process.Start needs to run it.
      File.Copy (Path.Combine (root, "stubs/util/gf_fix.exe"), UtilDir + "gf_fix.exe", true);
      // The form is built only after startup.txt and the loader are in place.
      form = new Form1 ();
    }

    static String Options240x400 (String autostart)
    {
      return "set cmdline \"g900fb.lowres=1 cpufreq-pxa2xx.pxa27x_maxfreq=520 g900fb.buffers=2"
        + " g900_pwr_btn.noreset=1\"\n#autostart=" + autostart + "\n";
    }

    T Find<T> (String name) where T : Control
    {
      // Searches nested controls too; taking element zero throws if no control has that name.
      return (T) form.Controls.Find (name, true)[0];
    }

    static String Startup ()
    {
      return File.ReadAllText (UtilDir + "startup.txt");
    }

    // Pumps the window's messages, its timer included, until done says so or ten seconds pass.
    static void PumpUntil (Func<bool> done)
    {
      DateTime deadline = DateTime.Now.AddSeconds (10);
      // On timeout it returns quietly, leaving the caller's assertion to fail.
      while (!done () && DateTime.Now < deadline)
      {
        Application.DoEvents ();
        Thread.Sleep (50);
      }
    }

    static String[] LoaderStarts (int count)
    {
      PumpUntil (() => File.Exists (Log) && File.ReadAllLines (Log).Length >= count);
      // An empty array stands for no log, so an assertion on the expected lines fails instead of a
      // file read throwing.
      return File.Exists (Log) ? File.ReadAllLines (Log) : new String[0];
    }

    [Fact]
    public void OpeningShowsTheOptionsAndLeavesTheFileAsItWas ()
    {
      String text = "set cmdline \"g900fb.lowres=0 cpufreq-pxa2xx.pxa27x_maxfreq=312 g900fb.buffers=2"
        + " g900_pwr_btn.noreset=0\"\r\n#autostart=0\r\n";
      Open (text);
      form.Show ();

      // lowres=0 selects ResRad1, buffers=2 ticks checkDB and noreset=0 ticks chNoBtnReset, so
      // that box is the inverse of the value.
      Assert.True (Find<RadioButton> ("ResRad1").Checked);
      Assert.False (Find<RadioButton> ("ResRad2").Checked);
      Assert.Equal ("312", Find<DomainUpDown> ("CPUUpDown1").Text);
      Assert.True (Find<CheckBox> ("checkDB").Checked);
      Assert.True (Find<CheckBox> ("chNoBtnReset").Checked);
      Assert.Equal ("0", Find<DomainUpDown> ("domAutoStart").Text);
      // Showing the form must not rewrite the file; CRLF endings are compared byte for byte.
      Assert.Equal (text, Startup ());
    }

    [Fact]
    public void SaveOptionsChangesOnlyTheValuesAfterTheKeys ()
    {
      String text = "# boot\r\nset cmdline \"g900fb.lowres=1 cpufreq-pxa2xx.pxa27x_maxfreq=520\"\r\n"
        + "set opts \"g900fb.buffers=1 g900_pwr_btn.noreset=1\"\r\n#autostart=0\r\nboot\r\n";
      Open (text);
      form.Show ();

      Find<RadioButton> ("ResRad1").PerformClick ();
      Find<DomainUpDown> ("CPUUpDown1").SelectedItem = "208";
      Find<CheckBox> ("checkDB").Checked = true;
      Find<CheckBox> ("chNoBtnReset").Checked = true;
      Find<DomainUpDown> ("domAutoStart").SelectedItem = "7";
      Find<Button> ("Savebutton").PerformClick ();

      // Only the values change, even though the keys are split across two set lines, and the
      // comment line, the boot line and the CRLF endings stay as they were: 520 becomes 208 and
      // noreset=1 becomes 0 because the box is ticked.
      String expected = text.Replace ("lowres=1", "lowres=0").Replace ("maxfreq=520", "maxfreq=208")
        .Replace ("buffers=1", "buffers=2").Replace ("noreset=1", "noreset=0")
        .Replace ("autostart=0", "autostart=7");
      Assert.Equal (expected, Startup ());
    }

    [Fact]
    public void StartSavesTheOptionsThenRunsTheLoaderWithTheChosenResolution ()
    {
      Open (Options240x400 ("0"));
      form.Show ();

      Find<RadioButton> ("ResRad1").PerformClick ();
      Find<Button> ("buttonStart").PerformClick ();
      // ResRad1 gives /res:800x480 and ResRad2 gives 400x240; the file is saved before each run.
      Assert.Equal (new[] { "/start:0x2000000 /res:800x480" }, LoaderStarts (1));
      Assert.Contains ("g900fb.lowres=0", Startup ());

      Find<RadioButton> ("ResRad2").PerformClick ();
      Find<Button> ("buttonStart").PerformClick ();
      Assert.Equal ("/start:0x2000000 /res:400x240", LoaderStarts (2)[1]);
      Assert.Contains ("g900fb.lowres=1", Startup ());
    }

    [Fact]
    public void AutostartRunsTheLoaderWhenTheCountdownRunsOut ()
    {
      Open (Options240x400 ("1"));
      form.Show ();

      Assert.Equal (new[] { "/start:0x2000000 /res:400x240" }, LoaderStarts (1));
    }

    [Fact]
    public void AClickDuringTheCountdownCancelsIt ()
    {
      Open (Options240x400 ("2"));
      form.Show ();
      Button start = Find<Button> ("buttonStart");
      // Waits until the two-second countdown shows on the Start button.
      PumpUntil (() => start.Text == "2 ... Cancel");

      start.PerformClick ();
      Assert.Equal ("Start", start.Text);
      // Three seconds outlast the cancelled countdown, so a run it had left pending would have
      // written the log.
      DateTime past = DateTime.Now.AddSeconds (3);
      PumpUntil (() => DateTime.Now > past);
      Assert.False (File.Exists (Log));
      Assert.Equal ("Start", start.Text);
    }

    [Fact]
    public void AMissingKeyKeepsItsDefaultAndSaveLeavesTheRestAlone ()
    {
      String text = "set cmdline \"g900fb.lowres=0 g900fb.buffers=1 g900_pwr_btn.noreset=0\"\n#autostart=0\n";
      Open (text);
      // Read before Show, because startup.txt has no maxfreq key and the value must stay
      // unchanged.
      String designerDefault = Find<DomainUpDown> ("CPUUpDown1").Text;
      form.Show ();

      Assert.Equal (designerDefault, Find<DomainUpDown> ("CPUUpDown1").Text);
      Assert.True (Find<RadioButton> ("ResRad1").Checked);
      Assert.False (Find<CheckBox> ("checkDB").Checked);
      Assert.True (Find<CheckBox> ("chNoBtnReset").Checked);

      Find<RadioButton> ("ResRad2").PerformClick ();
      Find<CheckBox> ("checkDB").Checked = true;
      Find<Button> ("Savebutton").PerformClick ();
      // Saving does not add the missing maxfreq key.
      Assert.Equal (text.Replace ("lowres=0", "lowres=1").Replace ("buffers=1", "buffers=2"), Startup ());
    }
  }
}
