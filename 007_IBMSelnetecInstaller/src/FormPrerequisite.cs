/*
 * Form: FormPrerequisite
 * Description: Installs prerequisite software
 * 
 */

using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Resources;
using System.Reflection;
using IBM.Selnetec.Diagnostics;

namespace IBM.Selnetec.Installer
{
	/// <summary>
	/// Summary description for FormPrerequisites.
	/// </summary>

	[System.Diagnostics.DebuggerDisplay("FormPrerequisite")]
	internal class FormPrerequisite : System.Windows.Forms.Form
	{
		#region Data Members

		/// <summary>
		/// Position in commands of the prerequisite now running; only the completion handler
		/// advances it, and only after a success.
		/// </summary>
		private int index = 0;
		/// <summary>
		/// Must hold at least one entry, because Load reads commands[0] without a check.
		/// </summary>
		private Prerequisite[] commands;
		private InstallerBase installer;
		private System.ComponentModel.BackgroundWorker installWorker;
		/// <summary>
		/// Stays null unless a command fails; the caller reads it through Error after the dialog
		/// closes.
		/// </summary>
		private System.Exception error = null;
		private System.Resources.ResourceManager rm;

		#endregion
		
		#region Windows Forms Designer Generated Code

		/// <summary>
		/// Only builds the controls; installer, commands, rm and the worker are set by the
		/// two-argument constructor that Load relies on.
		/// </summary>
		public FormPrerequisite()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Constructor
		/// </summary>

		public FormPrerequisite(InstallerBase _installer, Prerequisite[] _commands)
		{
			InitializeComponent();
			rm = new System.Resources.ResourceManager("IBM.Selnetec.Installer.Properties.Resources", Assembly.GetAssembly(typeof(FormPrerequisite)));		
			installer = _installer;
			commands = _commands;
			// One worker is reused for every command, started again only from its completion
			// handler, after the previous run has ended.
			installWorker = new System.ComponentModel.BackgroundWorker();
		}

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Panel panelTop;
		private System.Windows.Forms.PictureBox pictureBoxBanner;
		private System.Windows.Forms.Label labelDescription;
		private System.Windows.Forms.ProgressBar progressBarInstall;

		#endregion
		
		/// <summary>
		/// Gets the error code
		/// </summary>
		
		public Exception Error
		{
			get {
				return error;
			}
		}

		/// <summary>
		/// Load the form
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>

		private void formPrerequisite_Load(object sender, System.EventArgs args)
		{
			labelDescription.Text = commands[index].Description;

			// Setup installation worker

			installWorker.WorkerReportsProgress = false;
			installWorker.WorkerSupportsCancellation = false;
			// Handlers are attached once here rather than per run, so each run raises them exactly
			// once.
			installWorker.DoWork += new DoWorkEventHandler(installWorker_DoWork);
			installWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(installWorker_RunWorkerCompleted);
			
			// Start the asynchronous install

			installWorker.RunWorkerAsync();  
		}
		
		/// <summary>
		/// Form is being closed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>

		private void formPrerequisite_Closed(object sender, System.Windows.Forms.FormClosedEventArgs args)
		{
			installWorker.Dispose();
		}

		/// <summary>
		/// Install a prerequisite.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>

		private void installWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs args)  
		{
			// DoWork runs on a background thread, so it logs and executes the command without
			// touching any control.
			installer.WriteLog(TextLogEntryType.Debug, "PreReq", commands[index].Command + " " + commands[index].Arguments);

			int ret = installer.ExecuteCommand(commands[index].Command, commands[index].Arguments, 
									  commands[index].NoWindows, commands[index].Timeout);
				    
			// Any nonzero exit code is a failure: it becomes a Win32Exception carrying that code,
			// with the readable command line in Data, and throwing it here hands it to the
			// completion handler as args.Error.
			if (ret != 0)
			{
				string messageText = rm.GetString("ProcessFailed") + " "  + commands[index].Command + " "
				     + commands[index].Arguments;

				Exception ex = new System.ComponentModel.Win32Exception(ret);
				ex.Data.Add("MessageText", messageText);				  
				throw ex;
			}
		}

		/// <summary>
		/// Worker thread is complete
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>

		private void installWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)  
		{
			// This handler runs on the UI thread, so updating the label is allowed here.
			if (args.Error == null)
			{
				// Work to next command in the list

				if (++index < commands.Length)
				{
					// With three commands, success at index 2 makes ++index equal 3, which is not
					// below 3, so the form closes instead.
					labelDescription.Text = commands[index].Description;
					installWorker.RunWorkerAsync();
				}
				else
					this.Close();
			}
			else
			{
				// Handle error

				error = new ApplicationException(rm.GetString("PrerequisitesError"), args.Error);
				// The original failure is kept as InnerException; Source and the MessageIcon entry
				// in Data travel with the exception for whoever reads Error.
				error.Source = "OnPrerequisites";
				error.Data[(object) "MessageIcon"] = MessageBoxIcon.Error;
				// Closing after a failure skips every remaining command in the list.
				this.Close();
			}
		}
		
		#region Windows Forms Designer generated code 

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
				  components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.panelTop = new System.Windows.Forms.Panel();
			this.labelDescription = new System.Windows.Forms.Label();
			this.pictureBoxBanner = new System.Windows.Forms.PictureBox();
			this.progressBarInstall = new System.Windows.Forms.ProgressBar();
			this.panelTop.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxBanner)).BeginInit();
			this.SuspendLayout();
			// 
			// panelTop
			// 
			this.panelTop.BackColor = System.Drawing.Color.White;
			this.panelTop.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.panelTop.Controls.Add(this.labelDescription);
			this.panelTop.Controls.Add(this.pictureBoxBanner);
			this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelTop.Location = new System.Drawing.Point(0, 0);
			this.panelTop.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.panelTop.Name = "panelTop";
			this.panelTop.Size = new System.Drawing.Size(547, 49);
			this.panelTop.TabIndex = 0;
			// 
			// labelDescription
			// 
			this.labelDescription.AutoSize = true;
			this.labelDescription.Location = new System.Drawing.Point(21, 18);
			this.labelDescription.Name = "labelDescription";
			this.labelDescription.Size = new System.Drawing.Size(0, 17);
			this.labelDescription.TabIndex = 1;
			this.labelDescription.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// pictureBoxBanner
			// 
			this.pictureBoxBanner.BackgroundImage = global::IBM.Selnetec.Installer.Properties.Resources.TopBanner;
			this.pictureBoxBanner.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.pictureBoxBanner.Dock = System.Windows.Forms.DockStyle.Right;
			this.pictureBoxBanner.Location = new System.Drawing.Point(421, 0);
			this.pictureBoxBanner.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.pictureBoxBanner.Name = "pictureBoxBanner";
			this.pictureBoxBanner.Size = new System.Drawing.Size(126, 49);
			this.pictureBoxBanner.TabIndex = 0;
			this.pictureBoxBanner.TabStop = false;
			// 
			// progressBarInstall
			// 
			this.progressBarInstall.Location = new System.Drawing.Point(46, 100);
			this.progressBarInstall.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.progressBarInstall.Name = "progressBarInstall";
			this.progressBarInstall.Size = new System.Drawing.Size(456, 20);
			this.progressBarInstall.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			this.progressBarInstall.TabIndex = 1;
			// 
			// FormPrerequisite
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Gainsboro;
			this.ClientSize = new System.Drawing.Size(547, 160);
			this.ControlBox = false;
			this.Controls.Add(this.progressBarInstall);
			this.Controls.Add(this.panelTop);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormPrerequisite";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Installing Prerequisite Software";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.formPrerequisite_Closed);
			this.Load += new System.EventHandler(this.formPrerequisite_Load);
			this.panelTop.ResumeLayout(false);
			this.panelTop.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxBanner)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

	}
}
