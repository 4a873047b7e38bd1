/*
 * A fixed-size modal dialog for the service URL, user name, password and task display setting.
 * Each public property reads and writes the Text of its control directly, so the controls are the
 * only storage and nothing is checked or trimmed. OK and Cancel close the dialog through their
 * DialogResult. They are also its AcceptButton and CancelButton, so Enter and Escape do the same.
 */
using System;
using System.Windows.Forms;

namespace BriveVo.VSPlugin
{
    // ConfigureForm: the settings of the ExtremePlanner service that TasksControl talks to
    public class ConfigureForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox _ServiceUrl;
        private System.Windows.Forms.TextBox _Username;
        private System.Windows.Forms.TextBox _Password;
        /// <summary>
        /// Its DropDownStyle is left at the default, so the box stays editable: besides the two
        /// listed choices, a person's name can be typed in.
        /// </summary>
        private System.Windows.Forms.ComboBox _TaskDisplay;
        private System.Windows.Forms.Button _OkBtn;
        private System.Windows.Forms.Button _CancelBtn;

        public ConfigureForm()
        {
            InitializeComponent();
        }

        public string ServiceUrl
        {
            get { return _ServiceUrl.Text; }
            set { _ServiceUrl.Text = value; }
        }

        public string Username
        {
            get { return _Username.Text; }
            set { _Username.Text = value; }
        }

        public string Password
        {
            get { return _Password.Text; }
            set { _Password.Text = value; }
        }

        // "All Tasks", "My Tasks Only" or the name of the person whose tasks are shown
        public string TaskDisplay
        {
            get { return _TaskDisplay.Text; }
            set
            {
                // nothing stored yet keeps the default of all tasks
                if (value != null)
                {
                    _TaskDisplay.Text = value;
                }
            }
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this._ServiceUrl = new System.Windows.Forms.TextBox();
            this._Username = new System.Windows.Forms.TextBox();
            this._Password = new System.Windows.Forms.TextBox();
            this._TaskDisplay = new System.Windows.Forms.ComboBox();
            this._OkBtn = new System.Windows.Forms.Button();
            this._CancelBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Text = "Service URL:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 41);
            this.label2.Name = "label2";
            this.label2.Text = "User Name:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 67);
            this.label3.Name = "label3";
            this.label3.Text = "Password:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 93);
            this.label4.Name = "label4";
            this.label4.Text = "Task Display:";
            // 
            // _ServiceUrl
            // 
            this._ServiceUrl.Location = new System.Drawing.Point(95, 12);
            this._ServiceUrl.Name = "_ServiceUrl";
            this._ServiceUrl.Size = new System.Drawing.Size(280, 20);
            this._ServiceUrl.TabIndex = 0;
            // 
            // _Username
            // 
            this._Username.Location = new System.Drawing.Point(95, 38);
            this._Username.Name = "_Username";
            this._Username.Size = new System.Drawing.Size(280, 20);
            this._Username.TabIndex = 1;
            // 
            // _Password
            // 
            this._Password.Location = new System.Drawing.Point(95, 64);
            this._Password.Name = "_Password";
            this._Password.Size = new System.Drawing.Size(280, 20);
            this._Password.TabIndex = 2;
            this._Password.UseSystemPasswordChar = true;
            // 
            // _TaskDisplay
            // 
            this._TaskDisplay.FormattingEnabled = true;
            this._TaskDisplay.Items.AddRange(new object[] {
            "All Tasks",
            "My Tasks Only"});
            this._TaskDisplay.Location = new System.Drawing.Point(95, 90);
            this._TaskDisplay.Name = "_TaskDisplay";
            this._TaskDisplay.Size = new System.Drawing.Size(280, 21);
            this._TaskDisplay.TabIndex = 3;
            this._TaskDisplay.Text = "All Tasks";
            // 
            // _OkBtn
            // 
            this._OkBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._OkBtn.Location = new System.Drawing.Point(219, 124);
            this._OkBtn.Name = "_OkBtn";
            this._OkBtn.Size = new System.Drawing.Size(75, 23);
            this._OkBtn.TabIndex = 4;
            this._OkBtn.Text = "OK";
            this._OkBtn.UseVisualStyleBackColor = true;
            // 
            // _CancelBtn
            // 
            this._CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._CancelBtn.Location = new System.Drawing.Point(300, 124);
            this._CancelBtn.Name = "_CancelBtn";
            this._CancelBtn.Size = new System.Drawing.Size(75, 23);
            this._CancelBtn.TabIndex = 5;
            this._CancelBtn.Text = "Cancel";
            this._CancelBtn.UseVisualStyleBackColor = true;
            // 
            // ConfigureForm
            // 
            this.AcceptButton = this._OkBtn;
            this.CancelButton = this._CancelBtn;
            this.ClientSize = new System.Drawing.Size(387, 159);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label4);
            this.Controls.Add(this._ServiceUrl);
            this.Controls.Add(this._Username);
            this.Controls.Add(this._Password);
            this.Controls.Add(this._TaskDisplay);
            this.Controls.Add(this._OkBtn);
            this.Controls.Add(this._CancelBtn);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigureForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ExtremePlanner Configuration";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
