/*
 * Lets the user choose the serial port named under the touch registry key and, after confirmation,
 * restarts the device so the new setting applies. On load the form reads the ComPort string from
 * HARDWARE\Devicemap\TOUCH\SER under hkeyHive into the combo box. The Set button writes the combo
 * box text back to the same value.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace SendToCOM
{
	public class frmSendToCOM : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.ComboBox cmbPort;
		private System.Windows.Forms.Label labPort;
		private System.Windows.Forms.Button btOpenCOM;
		private System.Windows.Forms.Panel panel1;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
                    components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
            this.cmbPort = new System.Windows.Forms.ComboBox();
            this.labPort = new System.Windows.Forms.Label();
            this.btOpenCOM = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // cmbPort
            // 
            this.cmbPort.Font = new System.Drawing.Font("Arial", 16F, System.Drawing.FontStyle.Regular);
            this.cmbPort.Items.Add("COM2:");
            this.cmbPort.Items.Add("COM3:");
            this.cmbPort.Items.Add("COM4:");
            this.cmbPort.Items.Add("COM5:");
            this.cmbPort.Location = new System.Drawing.Point(25, 50);
            this.cmbPort.Name = "cmbPort";
            this.cmbPort.Size = new System.Drawing.Size(102, 31);
            this.cmbPort.TabIndex = 28;
            // 
            // labPort
            // 
            this.labPort.Font = new System.Drawing.Font("Arial", 16F, System.Drawing.FontStyle.Regular);
            this.labPort.Location = new System.Drawing.Point(21, 12);
            this.labPort.Name = "labPort";
            this.labPort.Size = new System.Drawing.Size(111, 37);
            this.labPort.Text = "COM Port";
            this.labPort.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // btOpenCOM
            // 
            this.btOpenCOM.Font = new System.Drawing.Font("Arial", 16F, System.Drawing.FontStyle.Regular);
            this.btOpenCOM.Location = new System.Drawing.Point(145, 41);
            this.btOpenCOM.Name = "btOpenCOM";
            this.btOpenCOM.Size = new System.Drawing.Size(90, 40);
            this.btOpenCOM.TabIndex = 38;
            this.btOpenCOM.Text = "Set";
            this.btOpenCOM.Click += new System.EventHandler(this.btOpenCOM_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btOpenCOM);
            this.panel1.Controls.Add(this.labPort);
            this.panel1.Controls.Add(this.cmbPort);
            this.panel1.Location = new System.Drawing.Point(23, 19);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(260, 100);
            // 
            // frmSendToCOM
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.Silver;
            this.ClientSize = new System.Drawing.Size(318, 145);
            this.Controls.Add(this.panel1);
            this.Location = new System.Drawing.Point(20, 20);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSendToCOM";
            this.Text = "Set COM Port (ELO)";
            this.Load += new System.EventHandler(this.frmSendToCOM_Load);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		public frmSendToCOM()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		private void frmSendToCOM_Load(object sender, System.EventArgs e)
		{
			string ComPort="";

			// The return value is ignored; if the read fails, ComPort stays empty and the combo
			// box shows no port.
			CReg.UtilRegistry.GetValue(@"HARDWARE\Devicemap\TOUCH\SER","ComPort",ref ComPort);
			cmbPort.Text= ComPort;
		}
	
		private void btOpenCOM_Click(object sender, System.EventArgs e)
		{
			string ComPort;
			// Text is whatever the combo box holds, typed or chosen from the list, and is written
			// without checking.
			ComPort= cmbPort.Text;
			if(!CReg.UtilRegistry.SetValue(@"HARDWARE\Devicemap\TOUCH\SER","ComPort",ComPort))
			{
				// Nothing was stored, so there is nothing to take effect.
				MessageBox.Show("COM Port not changed!","Warning !");
				return;
			}

			DialogResult result = MessageBox.Show("COM Port Changed!\n\r Press 'YES' to take effect","Warning !",MessageBoxButtons.YesNo ,MessageBoxIcon.Asterisk,MessageBoxDefaultButton.Button1);
			if(result==DialogResult.Yes)
			{
				// Flushing first makes the written value reach storage before reboot.exe restarts
				// the device.
				CReg.UtilRegistry.RegSave();
				System.Diagnostics.Process p = new System.Diagnostics.Process();
				try 
				{
					p.StartInfo.FileName="reboot.exe";
                    p.Start();
				}
				catch (Exception e1)
				{
					// A failure to start reboot.exe is only written to the console; the new value
					// stays stored.
					Console.WriteLine(e1.Message);
				}
			}	
		}

	}
}
