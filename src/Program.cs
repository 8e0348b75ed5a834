/*
 * Shows a small settings form that reads a startup text file from a fixed storage-card folder,
 * shows five key=value settings from it in controls, writes edited values back in place, and
 * launches an external executable with a resolution argument. On load the file text is put into a
 * hidden text box. Each known key is found with IndexOf, and the characters right after it set a
 * control; a one-digit autostart value seeds a countdown. A one-second timer counts that down on
 * the Start button and at zero calls the Start handler, which saves the options and then launches
 * the process. Saving overwrites characters after each key and never changes the file's length.
 */
namespace AndroidStarter
{
  using System;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.Drawing;
  using System.IO;
  using System.Threading;
  using System.Windows.Forms;

  static class Program
  {
    [MTAThread]
    static void Main ()
    {
      // Application.Run keeps the message loop going on this thread until the form closes.
      Application.Run (new Form1 ());
    }
  }

  public class Form1 : Form
  {
    private MainMenu mainMenu1;
    private DomainUpDown CPUUpDown1;
    private CheckBox checkDB;
    private Panel panel1;
    private RadioButton ResRad2;
    private RadioButton ResRad1;
    private Label label1;
    private Label label2;
    private Button buttonStart;
    private TextBox ConTB;
    private CheckBox chNoBtnReset;
    private String CFfile;
    private DomainUpDown domAutoStart;
    private Label label3;
    private System.Windows.Forms.Timer timer1;
    private System.ComponentModel.IContainer components = null;
    /// <summary>
    /// Seconds left before an automatic start. Zero means no countdown is running, and the Start
    /// handler tests this same value to choose between launching and cancelling.
    /// </summary>
    private int countdown = 0;
    private Button Savebutton;
    private Label label4;
    /// <summary>
    /// Folder, already ending in a backslash, from which both the settings file and the launched
    /// executable are taken.
    /// </summary>
    String utildir = "\\Storage Card\\ANDROID\\util\\";

    /// <summary>
    /// Follows the standard dispose pattern: the component container is released only on an
    /// explicit dispose, and base disposal always runs.
    /// </summary>
    protected override void Dispose (bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose ();
      }
      base.Dispose (disposing);
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent ()
    {
      this.mainMenu1 = new MainMenu ();
      this.CPUUpDown1 = new DomainUpDown ();
      this.checkDB = new CheckBox ();
      this.panel1 = new Panel ();
      this.ResRad2 = new RadioButton ();
      this.ResRad1 = new RadioButton ();
      this.label1 = new Label ();
      this.label2 = new Label ();
      this.buttonStart = new Button ();
      this.ConTB = new TextBox ();
      this.chNoBtnReset = new CheckBox ();
      this.domAutoStart = new DomainUpDown ();
      this.label3 = new Label ();
      this.timer1 = new System.Windows.Forms.Timer ();
      this.Savebutton = new Button ();
      this.label4 = new Label ();
      // Layout stays suspended while properties are set and resumes at the end, so controls are
      // not laid out again after each change.
      this.panel1.SuspendLayout ();
      this.SuspendLayout ();
      // 
      // CPUUpDown1
      // 
      this.CPUUpDown1.BackColor = System.Drawing.Color.White;
      this.CPUUpDown1.Font = new System.Drawing.Font ("Courier New", 10F, System.Drawing.FontStyle.Bold);
      this.CPUUpDown1.ForeColor = System.Drawing.Color.Black;
      // Each item is exactly three characters, and the save routine copies exactly three
      // characters after the frequency key.
      this.CPUUpDown1.Items.Add ("624");
      this.CPUUpDown1.Items.Add ("520");
      this.CPUUpDown1.Items.Add ("416");
      this.CPUUpDown1.Items.Add ("312");
      this.CPUUpDown1.Items.Add ("208");
      this.CPUUpDown1.Items.Add ("156");
      this.CPUUpDown1.Items.Add ("104");
      this.CPUUpDown1.Location = new System.Drawing.Point (133, 41);
      this.CPUUpDown1.Name = "CPUUpDown1";
      // Read-only, so the user can only step through the listed values rather than type one.
      this.CPUUpDown1.ReadOnly = true;
      this.CPUUpDown1.Size = new System.Drawing.Size (104, 23);
      this.CPUUpDown1.TabIndex = 6;
      // 
      // checkDB
      // 
      this.checkDB.BackColor = System.Drawing.Color.White;
      this.checkDB.Font = new System.Drawing.Font ("Courier New", 11F, System.Drawing.FontStyle.Bold);
      this.checkDB.ForeColor = System.Drawing.Color.Black;
      this.checkDB.Location = new System.Drawing.Point (6, 101);
      this.checkDB.Name = "checkDB";
      this.checkDB.Size = new System.Drawing.Size (159, 20);
      this.checkDB.TabIndex = 7;
      this.checkDB.Text = "DoubleBuffer";
      // 
      // panel1
      // 
      this.panel1.BackColor = System.Drawing.Color.White;
      this.panel1.Controls.Add (this.ResRad2);
      this.panel1.Controls.Add (this.ResRad1);
      this.panel1.Location = new System.Drawing.Point (124, 3);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size (113, 36);
      // 
      // ResRad2
      // 
      this.ResRad2.Checked = true;
      this.ResRad2.Dock = System.Windows.Forms.DockStyle.Top;
      this.ResRad2.Font = new System.Drawing.Font ("Courier New", 12F, System.Drawing.FontStyle.Bold);
      this.ResRad2.ForeColor = System.Drawing.Color.Black;
      this.ResRad2.Location = new System.Drawing.Point (0, 18);
      this.ResRad2.Name = "ResRad2";
      this.ResRad2.Size = new System.Drawing.Size (113, 18);
      this.ResRad2.TabIndex = 1;
      this.ResRad2.Text = "240x400";
      // 
      // ResRad1
      // 
      this.ResRad1.Dock = System.Windows.Forms.DockStyle.Top;
      this.ResRad1.Font = new System.Drawing.Font ("Courier New", 12F, System.Drawing.FontStyle.Bold);
      this.ResRad1.ForeColor = System.Drawing.Color.Black;
      this.ResRad1.Location = new System.Drawing.Point (0, 0);
      this.ResRad1.Name = "ResRad1";
      this.ResRad1.Size = new System.Drawing.Size (113, 18);
      this.ResRad1.TabIndex = 0;
      this.ResRad1.TabStop = false;
      this.ResRad1.Text = "480*800";
      // 
      // label1
      // 
      this.label1.BackColor = System.Drawing.Color.White;
      this.label1.Font = new System.Drawing.Font ("Courier New", 12F, System.Drawing.FontStyle.Bold);
      this.label1.ForeColor = System.Drawing.Color.Black;
      this.label1.Location = new System.Drawing.Point (6, 3);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size (115, 18);
      this.label1.Text = "Resolution:";
      // 
      // label2
      // 
      this.label2.BackColor = System.Drawing.Color.White;
      this.label2.Font = new System.Drawing.Font ("Courier New", 12F, System.Drawing.FontStyle.Bold);
      this.label2.ForeColor = System.Drawing.Color.Black;
      this.label2.Location = new System.Drawing.Point (6, 42);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size (122, 22);
      this.label2.Text = "CPU maxfreq:";
      // 
      // buttonStart
      // 
      this.buttonStart.BackColor = System.Drawing.Color.FromArgb (((System.Int32)(((System.Byte)(192)))), ((System.Int32)(((System.Byte)(255)))), ((System.Int32)(((System.Byte)(192)))));
      this.buttonStart.Font = new System.Drawing.Font ("Tahoma", 16F, System.Drawing.FontStyle.Bold);
      this.buttonStart.ForeColor = System.Drawing.Color.Black;
      this.buttonStart.Location = new System.Drawing.Point (6, 145);
      this.buttonStart.Name = "buttonStart";
      this.buttonStart.Size = new System.Drawing.Size (231, 56);
      this.buttonStart.TabIndex = 12;
      this.buttonStart.Text = "Start";
      this.buttonStart.Click += new System.EventHandler (this.buttonStart_Click);
      // 
      // ConTB
      // 
      this.ConTB.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.ConTB.BackColor = System.Drawing.Color.White;
      this.ConTB.Font = new System.Drawing.Font ("Courier New", 8F, System.Drawing.FontStyle.Regular);
      this.ConTB.ForeColor = System.Drawing.Color.White;
      this.ConTB.Location = new System.Drawing.Point (6, 237);
      this.ConTB.Multiline = true;
      this.ConTB.Name = "ConTB";
      this.ConTB.ScrollBars = System.Windows.Forms.ScrollBars.Both;
      this.ConTB.Size = new System.Drawing.Size (231, 31);
      this.ConTB.TabIndex = 13;
      // Kept invisible; it holds the file text for key searches and is not used for user input.
      this.ConTB.Visible = false;
      // 
      // chNoBtnReset
      // 
      this.chNoBtnReset.BackColor = System.Drawing.Color.White;
      this.chNoBtnReset.Font = new System.Drawing.Font ("Courier New", 11F, System.Drawing.FontStyle.Bold);
      this.chNoBtnReset.ForeColor = System.Drawing.Color.Black;
      this.chNoBtnReset.Location = new System.Drawing.Point (6, 118);
      this.chNoBtnReset.Name = "chNoBtnReset";
      this.chNoBtnReset.Size = new System.Drawing.Size (231, 21);
      this.chNoBtnReset.TabIndex = 17;
      this.chNoBtnReset.Text = "Power Button = Reset";
      // 
      // domAutoStart
      // 
      this.domAutoStart.BackColor = System.Drawing.Color.White;
      this.domAutoStart.Font = new System.Drawing.Font ("Courier New", 10F, System.Drawing.FontStyle.Bold);
      this.domAutoStart.ForeColor = System.Drawing.Color.Black;
      // Items run from 9 down to 0 and are all one digit, because load and save each read or write
      // a single character after the autostart key.
      this.domAutoStart.Items.Add ("9");
      this.domAutoStart.Items.Add ("8");
      this.domAutoStart.Items.Add ("7");
      this.domAutoStart.Items.Add ("6");
      this.domAutoStart.Items.Add ("5");
      this.domAutoStart.Items.Add ("4");
      this.domAutoStart.Items.Add ("3");
      this.domAutoStart.Items.Add ("2");
      this.domAutoStart.Items.Add ("1");
      this.domAutoStart.Items.Add ("0");
      this.domAutoStart.Location = new System.Drawing.Point (177, 67);
      this.domAutoStart.Name = "domAutoStart";
      this.domAutoStart.ReadOnly = true;
      this.domAutoStart.Size = new System.Drawing.Size (60, 23);
      this.domAutoStart.TabIndex = 18;
      // 
      // label3
      // 
      this.label3.BackColor = System.Drawing.Color.White;
      this.label3.Font = new System.Drawing.Font ("Courier New", 12F, System.Drawing.FontStyle.Bold);
      this.label3.ForeColor = System.Drawing.Color.Black;
      this.label3.Location = new System.Drawing.Point (6, 64);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size (112, 16);
      this.label3.Text = "Autostart:";
      // 
      // timer1
      // 
      this.timer1.Enabled = true;
      this.timer1.Interval = 1000;
      this.timer1.Tick += new System.EventHandler (this.timer1_Tick);
      // 
      // Savebutton
      // 
      this.Savebutton.BackColor = System.Drawing.Color.White;
      this.Savebutton.ForeColor = System.Drawing.Color.Black;
      this.Savebutton.Location = new System.Drawing.Point (73, 214);
      this.Savebutton.Name = "Savebutton";
      this.Savebutton.Size = new System.Drawing.Size (92, 17);
      this.Savebutton.TabIndex = 21;
      this.Savebutton.Text = "Save Options";
      this.Savebutton.Click += new System.EventHandler (this.Savebutton_Click);
      // 
      // label4
      // 
      this.label4.BackColor = System.Drawing.Color.White;
      this.label4.Font = new System.Drawing.Font ("Courier New", 7F, System.Drawing.FontStyle.Bold);
      this.label4.ForeColor = System.Drawing.Color.Black;
      this.label4.Location = new System.Drawing.Point (6, 80);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size (96, 10);
      this.label4.Text = "*0=disable";
      // 
      // Form1
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF (96F, 96F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.AutoScroll = true;
      this.BackColor = System.Drawing.Color.White;
      this.ClientSize = new System.Drawing.Size (240, 268);
      this.Controls.Add (this.label4);
      this.Controls.Add (this.Savebutton);
      this.Controls.Add (this.label3);
      this.Controls.Add (this.domAutoStart);
      this.Controls.Add (this.chNoBtnReset);
      this.Controls.Add (this.ConTB);
      this.Controls.Add (this.buttonStart);
      this.Controls.Add (this.label2);
      this.Controls.Add (this.label1);
      this.Controls.Add (this.panel1);
      this.Controls.Add (this.checkDB);
      this.Controls.Add (this.CPUUpDown1);
      this.Font = new System.Drawing.Font ("Courier New", 12F, System.Drawing.FontStyle.Regular);
      this.ForeColor = System.Drawing.Color.Black;
      this.Menu = this.mainMenu1;
      this.Name = "Form1";
      this.Text = "AndroidStarter";
      this.Load += new System.EventHandler (this.Form1_Load);
      this.panel1.ResumeLayout (false);
      this.ResumeLayout (false);

    }
    #endregion

    public Form1 ()
    {
      InitializeComponent ();
    }

    /// <summary>
    /// Runs when the form loads; any key missing from the file leaves its control at the designer
    /// default.
    /// </summary>
    private void Form1_Load (object sender, System.EventArgs e)
    {
      // The character array is sized from the stream's byte length and filled by a single Read
      // call.
      StreamReader sr = new StreamReader (utildir + "startup.txt");
      char[] thatwholefile = new char[sr.BaseStream.Length];
      sr.Read (thatwholefile, 0, (Int32) (sr.BaseStream.Length));
      sr.Close ();

      ConTB.Text = new string (thatwholefile);
      int pos = -1;
      bool anyerror = false;
      String Key = "g900fb.lowres=";
      // IndexOf returns -1 when the key is absent, so pos becomes Key.Length - 1 and the test
      // below fails; a key found anywhere, offset 0 included, gives at least Key.Length.
      pos = ConTB.Text.IndexOf (Key) + Key.Length;
      if (pos >= Key.Length)
      {
        // Only the first character after the key is checked: '0' selects the first radio button
        // and any other character selects the second, e.g. "g900fb.lowres=0" picks ResRad1.
        if (ConTB.Text[pos] == '0')
        {
          ResRad1.Checked = true;
          ResRad2.Checked = false;
        }
        else
        {
          ResRad1.Checked = false;
          ResRad2.Checked = true;
        }
      }
      else
      { anyerror = true; }

      Key = "cpufreq-pxa2xx.pxa27x_maxfreq=";
      pos = ConTB.Text.IndexOf (Key) + Key.Length;
      if (pos >= Key.Length)
      { 
        // Takes exactly three characters, e.g. "cpufreq-pxa2xx.pxa27x_maxfreq=416" shows 416;
        // Substring throws if fewer than three characters follow the key.
        CPUUpDown1.Text = ConTB.Text.Substring (pos, 3); 
      }
      else
      { anyerror = true; }

      Key = "g900fb.buffers=";
      pos = ConTB.Text.IndexOf (Key) + Key.Length;
      if (pos >= Key.Length)
      {
        // '2' ticks the box and any other character clears it, the same mapping the save routine
        // writes back as '2' or '1'.
        checkDB.Checked = ConTB.Text[pos] == '2';
      }
      else
      { anyerror = true; }

      Key = "g900_pwr_btn.noreset=";
      pos = ConTB.Text.IndexOf (Key) + Key.Length;
      if (pos >= Key.Length)
      {
        // Inverted mapping: '0' ticks the box, matching the save routine, which writes '0' when
        // checked and '1' otherwise.
        chNoBtnReset.Checked = ConTB.Text[pos] == '0';
      }
      else
      { anyerror = true; }

      Key = "#autostart=";
      pos = ConTB.Text.IndexOf (Key) + Key.Length;
      if (pos >= Key.Length)
      {
        // One character is read and parsed as the countdown, e.g. "#autostart=5" gives 5, so the
        // launch happens on the fifth timer tick; a non-digit makes Int32.Parse throw.
        domAutoStart.Text = ConTB.Text.Substring (pos, 1);
        countdown = Int32.Parse (domAutoStart.Text);
      }
      else
      { anyerror = true; }

      // The text is written back without changes, so loading the form does not alter any setting
      // in the file.
      StreamWriter sw = new StreamWriter (utildir + "startup.txt");
      sw.Write (ConTB.Text.ToCharArray());
      sw.Close ();
    }

    private void buttonStart_Click (object sender, System.EventArgs e)
    {
      // Zero means launch now. A nonzero value means a countdown is running, and this click
      // cancels it.
      if (countdown == 0)
      {
        // Saving first puts the current control values into the file on disk before the executable
        // starts.
        this.Savebutton_Click (sender, e);
        // The two branches differ only in the resolution argument: the first radio button passes
        // 800x480 and the second passes 400x240.
        if (ResRad1.Checked)
        {
          System.Diagnostics.Process loader = new System.Diagnostics.Process ();
          loader.StartInfo.FileName = utildir + "\\gf_fix.exe";
          loader.StartInfo.Arguments = "/start:0x2000000 /res:800x480";
          loader.Start ();
          // Dispose frees only the Process object; the started process keeps running.
          loader.Dispose ();
        }
        else
        {
          System.Diagnostics.Process loader = new System.Diagnostics.Process ();
          loader.StartInfo.FileName = utildir + "\\gf_fix.exe";
          loader.StartInfo.Arguments = "/start:0x2000000 /res:400x240";
          loader.Start ();
          loader.Dispose ();
        }
      }
      else
      {
        // Zeroing countdown makes later ticks do nothing and returns the button to its idle label.
        countdown = 0;
        buttonStart.Text = "Start";
      }

    }

    private void timer1_Tick (object sender, System.EventArgs e)
    {
      // The label shows the value before it is decremented. With countdown 3 the button reads 3,
      // then 2, then 1, and the launch happens on the third tick.
      if (countdown > 0)
      {
        buttonStart.Text = countdown.ToString () + " ... Cancel";
        countdown -= 1;
        if (countdown == 0)
        {
          buttonStart.Text = "Starting..";
          // Because countdown is now 0, this call goes into the start branch rather than the cancel
          // branch.
          buttonStart_Click (sender, e);
        }
      }
    }

    private void Savebutton_Click (object sender, System.EventArgs e)
    {
      // Reads the file again instead of reusing the text from load, so the file's current contents
      // are the base for the edits.
      StreamReader sr = new StreamReader (utildir + "\\startup.txt");
      char[] thatwholefile = new char[sr.BaseStream.Length];
      sr.Read (thatwholefile, 0, (Int32) (sr.BaseStream.Length));
      sr.Close ();

      // Keys are searched in the text, but replacements go into the char array. Each write swaps
      // one character for one, so positions found in the text stay valid in the array and the file
      // length does not change.
      ConTB.Text = new string (thatwholefile);
      int pos = -1;
      String Key = "g900fb.lowres=";
      pos = ConTB.Text.IndexOf (Key) + Key.Length;
      // A missing key is skipped without error here and for each later key, and that part of the
      // file stays as it was.
      if (pos >= Key.Length)
      {
        if (ResRad1.Checked)
        {
          // Writes '0' for the first radio button and '1' for the second, the same mapping the
          // load routine reads.
          thatwholefile[pos] = '0';
        }
        else
        {
          thatwholefile[pos] = '1';
        }
      }

      Key = "cpufreq-pxa2xx.pxa27x_maxfreq=";
      pos = ConTB.Text.IndexOf (Key) + Key.Length;
      if (pos >= Key.Length)
      {
        // Fixed width: exactly three characters are overwritten, e.g. choosing 416 over a stored
        // 520 writes 416 in the same three positions.
        thatwholefile[pos] = CPUUpDown1.Text[0];
        thatwholefile[pos + 1] = CPUUpDown1.Text[1];
        thatwholefile[pos + 2] = CPUUpDown1.Text[2];
      }

      Key = "g900fb.buffers=";
      pos = ConTB.Text.IndexOf (Key) + Key.Length;
      if (pos >= Key.Length)
      {
        thatwholefile[pos] = checkDB.Checked ? '2' : '1';
      }

      Key = "g900_pwr_btn.noreset=";
      pos = ConTB.Text.IndexOf (Key) + Key.Length;
      if (pos >= Key.Length)
      {
        thatwholefile[pos] = chNoBtnReset.Checked ? '0' : '1';
      }

      Key = "#autostart=";
      pos = ConTB.Text.IndexOf (Key) + Key.Length;
      if (pos >= Key.Length)
      {
        // Only the first character of the selection is written; since every item is a single
        // digit, that character is the whole value.
        thatwholefile[pos] =  domAutoStart.Text[0];
      }

      // The whole modified array replaces the file's contents.
      StreamWriter sw = new StreamWriter (utildir + "\\startup.txt");
      sw.Write (thatwholefile);
      sw.Close ();
    }
  }

}
