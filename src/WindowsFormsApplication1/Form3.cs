/*
 * A Windows Forms dialog that runs batch scripts found under a base directory. On load it works
 * out that base path from MyGlobals.sfile_ini. Each button handler then writes and/or starts a
 * .bat file with no window and with standard output redirected. The create and reset handlers wait
 * for the script and show its captured output, while the services-console and ini-editor handlers
 * start it and return at once. Each handler disables the form while it works and re-enables it
 * afterwards, even after an exception, which is shown in a message box.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Diagnostics;

namespace WindowsFormsApplication1  
{
  
  
  public class Form3 : System.Windows.Forms.Form
  {
    private System.Windows.Forms.Button bMostrar;
    private System.Windows.Forms.Button bRESET;
    private System.Windows.Forms.GroupBox gUSU;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.TextBox tPASSWORD;
    private System.Windows.Forms.Label lUSUARIO;
    private System.Windows.Forms.TextBox tUSER;
    private System.Windows.Forms.Button OkButton;
    private System.Windows.Forms.CheckBox kUSU;
    private System.Windows.Forms.Button bINI;
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    /// <summary>
    /// Base directory used to build every script path; it stays empty until ver_base runs from
    /// Form3_Load.
    /// </summary>
    private string sbase="";
	// Constructor.
    public Form3()
    {
      InitializeComponent();
    }
    
  /// <summary>
  /// Uppercases the ini path and keeps everything before the first "\BASICO\" segment, so
  /// "d:\app\basico\x.ini" gives "D:\APP". Without that segment it falls back to the fixed default
  /// path.
  /// </summary>
  private void ver_base()
 {
  sbase="";
  string sx = MyGlobals.sfile_ini;
  sx=sx.ToUpper();
  // Because the path was uppercased first, the folder name matches whatever its original casing.
  int i = sx.IndexOf("\\BASICO\\");
  if (i == -1)
  {
   sbase = "C:\\HZENBEVIK";

  }
  else
   sbase = sx.Substring(0, i);

 }

   /// <summary>
   /// Generates %TEMP%\lsc.bat, which calls lsc_gers.bat and passes the user and password as two
   /// arguments only while the checkbox is ticked. It then runs the file, shows its output and
   /// deletes it.
   /// </summary>
   void OkButton_Click(object sender, EventArgs e)
    {
		this.Enabled=false;
       string sb="";
	    string sfile = System.Environment.GetEnvironmentVariable("TEMP",EnvironmentVariableTarget.Process) + "\\lsc.bat";
		
     try
     {
     // Abre el archivo
	   StreamWriter mydata = new StreamWriter(sfile);
       mydata.WriteLine("@echo off");
	   // Since "call" shares the environment, the called script receives BASE.
	   mydata.WriteLine("set \"BASE=" + sbase + "\"");    
	  
	     
		
		 if (kUSU.Checked)
		  mydata.WriteLine("call \"" + sbase + "\\basico\\lsc_gers.bat\" " + tUSER.Text + "  " + tPASSWORD.Text);
		 else
		  mydata.WriteLine("call \"" + sbase + "\\basico\\lsc_gers.bat\"");
		 
		mydata.WriteLine("exit");
	    // Closing before Start flushes the content so the script is complete when run.
	    mydata.Close();

        // ejecuta el archivo
       
	   Process p = new Process();
	   p.StartInfo.CreateNoWindow=true; 
	   p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
       p.StartInfo.UseShellExecute = false;
       p.StartInfo.RedirectStandardOutput = true;
       p.StartInfo.FileName = sfile;
       p.Start();
	   // Reading all output before WaitForExit keeps the child from stalling on a full output
	   // pipe.
	   sb = p.StandardOutput.ReadToEnd();
       p.WaitForExit();
	   MessageBox.Show(sb);   
     }

     catch (Exception err)
     {
       MessageBox.Show(err.ToString());
     }
	   // Sits outside the try, so the temporary file is removed after a failure as well.
	   if (File.Exists(sfile)) File.Delete(sfile);
	 
	   this.Enabled=true;


    }

    /// <summary>
    /// Reuses the same temporary file name to open the Services console, without waiting or reading
    /// output.
    /// </summary>
    void bMostrar_Click(object sender, EventArgs e)
	{
		
	   string sfile = System.Environment.GetEnvironmentVariable("TEMP",EnvironmentVariableTarget.Process) + "\\lsc.bat";
		
		this.Enabled=false;
     try
     {
     // Abre el archivo
	   StreamWriter mydata = new StreamWriter(sfile);
       mydata.WriteLine("@echo off");
       mydata.WriteLine("services.msc");
		mydata.WriteLine("exit");
	    mydata.Close();

        // ejecuta el archivo
       
	   Process p = new Process();
	   p.StartInfo.CreateNoWindow=true; 
	   p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
       p.StartInfo.UseShellExecute = false;
       p.StartInfo.RedirectStandardOutput = true;
       p.StartInfo.FileName = sfile;

       p.Start();
	   // Releases only the Process object; the started script keeps running.
	   p.Dispose();
     
     }

     catch (Exception err)
     {
       MessageBox.Show(err.ToString());
     }
	   this.Enabled=true;
		
	}//bMostrar_Click




     /// <summary>
     /// Runs the existing lsc_reset.bat directly, with no generated file, and shows its output once
     /// it finishes.
     /// </summary>
     void bRESET_Click(object sender, EventArgs e)
    {
		
	   string sfile = sbase + "\\basico\\lsc_reset.bat";
		this.Enabled=false;
       string sb="";
     try
     {
        // ejecuta el archivo
       
	   Process p = new Process();
	   p.StartInfo.CreateNoWindow=true; 
	   p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
       p.StartInfo.UseShellExecute = false;
       p.StartInfo.RedirectStandardOutput = true;
       p.StartInfo.FileName = sfile;
       p.Start();
	   sb = p.StandardOutput.ReadToEnd();
       p.WaitForExit();
	   MessageBox.Show(sb);   


	   }

     catch (Exception err)
     {
       MessageBox.Show(err.ToString());
     }
		this.Enabled=true;


    }
	
	
    /// <summary>
    /// Starts with the credentials group disabled to match the unticked checkbox, and fills sbase
    /// before any button can use it.
    /// </summary>
    void Form3_Load(object sender, EventArgs e)
    {
		gUSU.Enabled=false;
		ver_base(); 
    }
	
      
        void kUSU_CheckedChanged(object sender, EventArgs e)
        {
		// Credentials stay editable only while the checkbox is ticked.
		gUSU.Enabled=kUSU.Checked;
        }
		
		
		/// <summary>
		/// Rewrites gers_ini.bat inside the base's basico folder on each click so that it opens
		/// entorno.ini in Notepad, then starts it without waiting.
		/// </summary>
		void bINI_Click(object sender, EventArgs e)
		{
		string sfile = sbase + "\\basico\\gers_ini.bat";
		string sprg="notepad \"" + sbase + "\\basico\\entorno.ini\"";
		this.Enabled=false;
     try
     {
     // Abre el archivo
	    StreamWriter mydata = new StreamWriter(sfile);
       mydata.WriteLine("@echo off");
	   mydata.WriteLine(sprg);
		mydata.WriteLine("exit");
	    mydata.Close();
     
       
	   Process p = new Process();
	   p.StartInfo.CreateNoWindow=true; 
	   p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
       p.StartInfo.UseShellExecute = false;
       p.StartInfo.RedirectStandardOutput = true;
       p.StartInfo.FileName = sfile;
       p.Start();
	   p.Dispose();
	   }

     catch (Exception err)
     {
       MessageBox.Show(err.ToString());
     }
		this.Enabled=true;


	
		}

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// This method is required for Windows Forms designer support.
    /// Do not change the method contents inside the source code editor. The Forms designer might
    /// not be able to load this method if it was changed manually.
    /// </summary>
    private void InitializeComponent()
    {
		this.bMostrar = new System.Windows.Forms.Button();
		this.bRESET = new System.Windows.Forms.Button();
		this.gUSU = new System.Windows.Forms.GroupBox();
		this.label1 = new System.Windows.Forms.Label();
		this.tPASSWORD = new System.Windows.Forms.TextBox();
		this.lUSUARIO = new System.Windows.Forms.Label();
		this.tUSER = new System.Windows.Forms.TextBox();
		this.OkButton = new System.Windows.Forms.Button();
		this.CancelButton = ((System.Windows.Forms.IButtonControl)(new System.Windows.Forms.Button()));
		this.kUSU = new System.Windows.Forms.CheckBox();
		this.bINI = new System.Windows.Forms.Button();
		this.gUSU.SuspendLayout();
		this.SuspendLayout();
		// 
		// bMostrar
		// 
		this.bMostrar.Location = new System.Drawing.Point(450, 20);
		this.bMostrar.Name = "bMostrar";
		this.bMostrar.Size = new System.Drawing.Size(154, 92);
		this.bMostrar.TabIndex = 4;
		this.bMostrar.Text = "&Mostrar Administrador de Servicios";
		this.bMostrar.UseVisualStyleBackColor = true;
		this.bMostrar.Click += new System.EventHandler(this.bMostrar_Click);
		// 
		// bRESET
		// 
		this.bRESET.Location = new System.Drawing.Point(620, 20);
		this.bRESET.Name = "bRESET";
		this.bRESET.Size = new System.Drawing.Size(138, 91);
		this.bRESET.TabIndex = 5;
		this.bRESET.Text = "&Reiniciar Servicio GERS";
		this.bRESET.UseVisualStyleBackColor = true;
		this.bRESET.Click += new System.EventHandler(this.bRESET_Click);
		// 
		// gUSU
		// 
		this.gUSU.Controls.Add(this.label1);
		this.gUSU.Controls.Add(this.tPASSWORD);
		this.gUSU.Controls.Add(this.lUSUARIO);
		this.gUSU.Controls.Add(this.tUSER);
		this.gUSU.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
		this.gUSU.Location = new System.Drawing.Point(16, 14);
		this.gUSU.Name = "gUSU";
		this.gUSU.Size = new System.Drawing.Size(415, 100);
		this.gUSU.TabIndex = 1;
		this.gUSU.TabStop = false;
		// 
		// label1
		// 
		this.label1.AutoSize = true;
		this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
		this.label1.Location = new System.Drawing.Point(26, 67);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(148, 12);
		this.label1.TabIndex = 105;
		this.label1.Text = "Contraseña de la cuenta de usuario";
		// 
		// tPASSWORD
		// 
		this.tPASSWORD.Location = new System.Drawing.Point(194, 63);
		this.tPASSWORD.Name = "tPASSWORD";
		this.tPASSWORD.PasswordChar = '#';
		this.tPASSWORD.Size = new System.Drawing.Size(194, 18);
		this.tPASSWORD.TabIndex = 2;
		this.tPASSWORD.Text = "changeme";
		// 
		// lUSUARIO
		// 
		this.lUSUARIO.AutoSize = true;
		this.lUSUARIO.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
		this.lUSUARIO.Location = new System.Drawing.Point(26, 33);
		this.lUSUARIO.Name = "lUSUARIO";
		this.lUSUARIO.Size = new System.Drawing.Size(79, 12);
		this.lUSUARIO.TabIndex = 104;
		this.lUSUARIO.Text = "Cuenta de usuario";
		// 
		// tUSER
		// 
		this.tUSER.Location = new System.Drawing.Point(194, 29);
		this.tUSER.Name = "tUSER";
		this.tUSER.Size = new System.Drawing.Size(194, 18);
		this.tUSER.TabIndex = 1;
		this.tUSER.Text = ".\\usuario";
		// 
		// OkButton
		// 
		this.OkButton.ForeColor = System.Drawing.Color.Red;
		this.OkButton.Location = new System.Drawing.Point(16, 129);
		this.OkButton.Name = "OkButton";
		this.OkButton.Size = new System.Drawing.Size(415, 23);
		this.OkButton.TabIndex = 3;
		this.OkButton.Text = "&Crear Servicio GERS    ( Se necesitan privilégios de administrador )";
		this.OkButton.UseVisualStyleBackColor = true;
		this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
		// 
		// kUSU
		// 
		this.kUSU.AutoSize = true;
		this.kUSU.CheckAlign = System.Drawing.ContentAlignment.BottomLeft;
		this.kUSU.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
		this.kUSU.Location = new System.Drawing.Point(25, 12);
		this.kUSU.Name = "kUSU";
		this.kUSU.Size = new System.Drawing.Size(330, 16);
		this.kUSU.TabIndex = 0;
		this.kUSU.Text = "Usar cuenta de usuario del sistema para  iniciar la sesion del servicio GERS";
		this.kUSU.UseVisualStyleBackColor = true;
		this.kUSU.CheckedChanged += new System.EventHandler(this.kUSU_CheckedChanged);
		// 
		// bINI
		// 
		this.bINI.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.bINI.Location = new System.Drawing.Point(450, 130);
		this.bINI.Name = "bINI";
		this.bINI.Size = new System.Drawing.Size(308, 22);
		this.bINI.TabIndex = 6;
		this.bINI.Text = "&Editar Entorno.ini";
		this.bINI.UseVisualStyleBackColor = true;
		this.bINI.Click += new System.EventHandler(this.bINI_Click);
		// 
		// Form3
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(773, 214);
		this.Controls.Add(this.bINI);
		this.Controls.Add(this.kUSU);
		this.Controls.Add(this.gUSU);
		this.Controls.Add(this.bRESET);
		this.Controls.Add(this.bMostrar);
		this.Controls.Add(this.OkButton);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
		this.Name = "Form3";
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Text = "SERVICIO \"GERS\"  -  ( Diálogo solo para usuarios con privilégios de administra" +
    "dor " +
    ")";
		this.Load += new System.EventHandler(this.Form3_Load);
		this.gUSU.ResumeLayout(false);
		this.gUSU.PerformLayout();
		this.ResumeLayout(false);
		this.PerformLayout();

    }
    #endregion
  }
}
