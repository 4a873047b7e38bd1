/*
 * A Windows Forms user control, hosted with a DTE2 automation object, fetches projects and tasks
 * from a remote HTTP service as XML and lets the user edit the estimate, completed amount and
 * status of one task. On load, UpdateProjects builds a request and queues DoProjectResponse on the
 * thread pool. That worker parses the reply with ReadProjects into _Projects, and
 * UpdateProjectsView then refills the combo box and restores the last chosen project. Choosing a
 * project calls UpdateTasks, whose worker DoTaskResponse parses tasks with ReadTasks into the
 * shared _TaskData table and the _Tasks dictionary, then binds the grid through UpdateTaskView.
 * Methods that touch controls check InvokeRequired and re-invoke themselves on the UI thread, so
 * they can be called from workers. Settings pass through property wrappers over RegistryConfig,
 * with the password stored encrypted.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using EnvDTE;
using EnvDTE80;
using System.Data;

using Microsoft.Win32;

namespace BriveVo.VSPlugin
{
	/// <summary>
	/// User control holding all plug-in state: the project list, cached tasks, the status
	/// name-to-id map and the one DataTable the grid is bound to.
	/// </summary>
	public class TasksControl : System.Windows.Forms.UserControl
	{
        /// <summary>
        /// Placeholder put in the configuration form's password box; if the form returns it
        /// unchanged, the stored password is left alone, so the real password is never loaded into
        /// the form.
        /// </summary>
        private const string DEFAULT_PASSWORD = "__DEFAULT PASSWORD__!!";
        /// <summary>
        /// Marker written to LastProject when no project is selected; UpdateProjectsView treats it
        /// like a missing value and does not look it up by name.
        /// </summary>
        private const string NULL_PROJECT = "*";

        #region Private Fields

		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button _ProjectRefreshBtn;
		private System.Windows.Forms.ComboBox _ProjectList;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.DataGridView _TaskView;
		private System.Windows.Forms.GroupBox _TaskEditGroup;
		private System.Windows.Forms.Button _TaskSaveBtn;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox _TaskEditEstimate;
		private System.Windows.Forms.TextBox _TaskEditCompleted;
		private System.Windows.Forms.ComboBox _TaskEditStatus;
		/// <summary>
		/// Grid columns; their Name strings ("_TaskID", "_TaskName" and so on) are what
		/// row.Cells[...] and the event handlers use to find cells, so renaming a column breaks
		/// those lookups.
		/// </summary>
		private System.Windows.Forms.DataGridViewTextBoxColumn _TaskID;
		private System.Windows.Forms.DataGridViewTextBoxColumn _TaskName;
		private System.Windows.Forms.DataGridViewTextBoxColumn _TaskStory;
		private System.Windows.Forms.DataGridViewTextBoxColumn _TaskEstimate;
		private System.Windows.Forms.DataGridViewTextBoxColumn _TaskCompleted;
		private System.Windows.Forms.DataGridViewTextBoxColumn _TaskStatus;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Opens the configuration dialog; see _ConfigureBtn_Click for how changed settings lead to
		/// re-login and refresh.
		/// </summary>
		private System.Windows.Forms.Button _ConfigureBtn;

        /// <summary>
        /// Automation object given through SetDTE; it may be null, in which case output goes to
        /// Trace and the User-Agent carries no version.
        /// </summary>
        private DTE2 _dte;

        /// <summary>
        /// Projects in the order the combo box shows them: UpdateProjectsView adds names in list
        /// order, so UpdateTasks can use the combo's SelectedIndex directly as an index into this
        /// list.
        /// </summary>
        private List<ProjectListItem> _Projects = new List<ProjectListItem>();
        /// <summary>
        /// Parsed tasks keyed by task ID; a later task with the same ID replaces the earlier entry.
        /// The selection, save, tooltip and double-click code all look tasks up here by the grid's
        /// ID cell.
        /// </summary>
        private Dictionary<string, EPTaskItem> _Tasks = new Dictionary<string, EPTaskItem>();
        /// <summary>
        /// Status name to status id, taken from the states block of the task XML; saving a task
        /// turns the combo's chosen name into the id sent to the service.
        /// </summary>
        private Dictionary<string, string> _StatusCodes = new Dictionary<string, string>();
        /// <summary>
        /// Status names in document order, used to rebuild the status combo; a repeated name
        /// appears twice here but keeps only its last id in _StatusCodes.
        /// </summary>
        private List<string> _StatusCodeList = new List<string>();
        /// <summary>
        /// Lock object taken by DoTaskResponse so two queued task fetches never read and bind the
        /// response at the same time.
        /// </summary>
        private Object _TaskMutex = new Object();

        /// <summary>
        /// The one table the grid binds to: ReadTasks creates it once and afterwards only clears
        /// its rows, so the grid's binding keeps pointing at the same object.
        /// </summary>
        private DataTable _TaskData;

        /// <summary>
        /// Delegates with arguments or a return value, used with Control.Invoke so worker threads
        /// can run these methods on the UI thread.
        /// </summary>
        private delegate void StatusUpdateDelegate(int ival, int imax, string msg);
        private delegate void WorkItemDelegate(object state);
        private delegate DataTable ReadTasksDelegate(XmlTextReader xt);

		private System.Windows.Forms.Button _btnRefreshTasks;
		private System.Windows.Forms.ProgressBar _StatusProgress;

        /// <summary>
        /// True only while the project refresh button handler runs its two update calls; the
        /// combo's selection handler skips its own task fetch while it is set.
        /// </summary>
        private bool _InProjectRefresh = false;
        #endregion

        #region Constructors

        /// <summary>
        /// Binds each grid column to a column name of _TaskData; the names must match those
        /// ReadTasks creates ("id", "name", "story", "estimate", "completed", "status").
        /// </summary>
        public TasksControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

            // bind columns to the table items
            _TaskID.DataPropertyName = "id";
            _TaskName.DataPropertyName = "name";
            _TaskStory.DataPropertyName = "story";
            _TaskEstimate.DataPropertyName = "estimate";
            _TaskCompleted.DataPropertyName = "completed";
            _TaskStatus.DataPropertyName = "status";

            // The progress bar stays hidden until UpdateStatus gets a positive value.
            _StatusProgress.Visible = false;

            // stash our data table object for redisplay
            if (_TaskView.DataSource != null && _TaskView.DataSource is DataTable)
            {
                // Keeps any table already bound so later task loads reuse it instead of building a
                // new one.
                _TaskData = (DataTable)_TaskView.DataSource;
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes designer-created components only on an explicit dispose, then lets the base
            // class release the control's own resources.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this._ConfigureBtn = new System.Windows.Forms.Button();
            this._ProjectRefreshBtn = new System.Windows.Forms.Button();
            this._ProjectList = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this._TaskView = new System.Windows.Forms.DataGridView();
            this._TaskID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._TaskName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._TaskStory = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._TaskEstimate = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._TaskCompleted = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._TaskStatus = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._TaskEditGroup = new System.Windows.Forms.GroupBox();
            this._TaskEditEstimate = new System.Windows.Forms.TextBox();
            this._TaskEditCompleted = new System.Windows.Forms.TextBox();
            this._TaskEditStatus = new System.Windows.Forms.ComboBox();
            this._TaskSaveBtn = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this._btnRefreshTasks = new System.Windows.Forms.Button();
            this._StatusProgress = new System.Windows.Forms.ProgressBar();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._TaskView)).BeginInit();
            this._TaskEditGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this._ConfigureBtn);
            this.groupBox1.Controls.Add(this._ProjectRefreshBtn);
            this.groupBox1.Controls.Add(this._ProjectList);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(740, 44);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            // 
            // _ConfigureBtn
            // 
            this._ConfigureBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._ConfigureBtn.Location = new System.Drawing.Point(659, 13);
            this._ConfigureBtn.Name = "_ConfigureBtn";
            this._ConfigureBtn.Size = new System.Drawing.Size(75, 23);
            this._ConfigureBtn.TabIndex = 3;
            this._ConfigureBtn.Text = "Configure";
            this._ConfigureBtn.UseVisualStyleBackColor = true;
            this._ConfigureBtn.Click += new System.EventHandler(this._ConfigureBtn_Click);
            // 
            // _ProjectRefreshBtn
            // 
            this._ProjectRefreshBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._ProjectRefreshBtn.Location = new System.Drawing.Point(578, 13);
            this._ProjectRefreshBtn.Name = "_ProjectRefreshBtn";
            this._ProjectRefreshBtn.Size = new System.Drawing.Size(75, 23);
            this._ProjectRefreshBtn.TabIndex = 2;
            this._ProjectRefreshBtn.Text = "Refresh";
            this._ProjectRefreshBtn.UseVisualStyleBackColor = true;
            this._ProjectRefreshBtn.Click += new System.EventHandler(this._ProjectRefreshBtn_Click);
            // 
            // _ProjectList
            // 
            this._ProjectList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._ProjectList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._ProjectList.FormattingEnabled = true;
            this._ProjectList.Location = new System.Drawing.Point(60, 15);
            this._ProjectList.Name = "_ProjectList";
            this._ProjectList.Size = new System.Drawing.Size(512, 21);
            this._ProjectList.TabIndex = 1;
            this._ProjectList.SelectedIndexChanged += new System.EventHandler(this._ProjectList_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(48, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Projects:";
            // 
            // _TaskView
            // 
            this._TaskView.AllowUserToAddRows = false;
            this._TaskView.AllowUserToDeleteRows = false;
            this._TaskView.AllowUserToOrderColumns = true;
            this._TaskView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._TaskView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this._TaskView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this._TaskID,
            this._TaskName,
            this._TaskStory,
            this._TaskEstimate,
            this._TaskCompleted,
            this._TaskStatus});
            this._TaskView.Location = new System.Drawing.Point(3, 53);
            this._TaskView.MultiSelect = false;
            this._TaskView.Name = "_TaskView";
            this._TaskView.ReadOnly = true;
            this._TaskView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this._TaskView.Size = new System.Drawing.Size(740, 184);
            this._TaskView.TabIndex = 1;
            this._TaskView.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this._TaskView_CellFormatting);
            this._TaskView.CellMouseDoubleClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this._TaskView_CellMouseDoubleClick);
            this._TaskView.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this._TaskView_DataError);
            this._TaskView.SelectionChanged += new System.EventHandler(this._TaskView_SelectionChanged);
            // 
            // _TaskID
            // 
            this._TaskID.FillWeight = 1F;
            this._TaskID.HeaderText = "ID";
            this._TaskID.Name = "_TaskID";
            this._TaskID.ReadOnly = true;
            this._TaskID.Width = 45;
            // 
            // _TaskName
            // 
            this._TaskName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this._TaskName.HeaderText = "Task";
            this._TaskName.Name = "_TaskName";
            this._TaskName.ReadOnly = true;
            // 
            // _TaskStory
            // 
            this._TaskStory.HeaderText = "User Story";
            this._TaskStory.Name = "_TaskStory";
            this._TaskStory.ReadOnly = true;
            this._TaskStory.Width = 150;
            // 
            // _TaskEstimate
            // 
            this._TaskEstimate.FillWeight = 5F;
            this._TaskEstimate.HeaderText = "Estimated";
            this._TaskEstimate.Name = "_TaskEstimate";
            this._TaskEstimate.ReadOnly = true;
            this._TaskEstimate.Width = 75;
            // 
            // _TaskCompleted
            // 
            this._TaskCompleted.FillWeight = 5F;
            this._TaskCompleted.HeaderText = "Completed";
            this._TaskCompleted.Name = "_TaskCompleted";
            this._TaskCompleted.ReadOnly = true;
            this._TaskCompleted.Width = 75;
            // 
            // _TaskStatus
            // 
            this._TaskStatus.FillWeight = 5F;
            this._TaskStatus.HeaderText = "Status";
            this._TaskStatus.Name = "_TaskStatus";
            this._TaskStatus.ReadOnly = true;
            this._TaskStatus.Width = 75;
            // 
            // _TaskEditGroup
            // 
            this._TaskEditGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._TaskEditGroup.Controls.Add(this._TaskEditEstimate);
            this._TaskEditGroup.Controls.Add(this._TaskEditCompleted);
            this._TaskEditGroup.Controls.Add(this._TaskEditStatus);
            this._TaskEditGroup.Controls.Add(this._TaskSaveBtn);
            this._TaskEditGroup.Controls.Add(this.label4);
            this._TaskEditGroup.Controls.Add(this.label3);
            this._TaskEditGroup.Controls.Add(this.label2);
            this._TaskEditGroup.Location = new System.Drawing.Point(3, 243);
            this._TaskEditGroup.Name = "_TaskEditGroup";
            this._TaskEditGroup.Size = new System.Drawing.Size(603, 54);
            this._TaskEditGroup.TabIndex = 2;
            this._TaskEditGroup.TabStop = false;
            this._TaskEditGroup.Text = "Task Update:";
            // 
            // _TaskEditEstimate
            // 
            this._TaskEditEstimate.Location = new System.Drawing.Point(60, 19);
            this._TaskEditEstimate.Name = "_TaskEditEstimate";
            this._TaskEditEstimate.Size = new System.Drawing.Size(100, 20);
            this._TaskEditEstimate.TabIndex = 6;
            // 
            // _TaskEditCompleted
            // 
            this._TaskEditCompleted.Location = new System.Drawing.Point(238, 19);
            this._TaskEditCompleted.Name = "_TaskEditCompleted";
            this._TaskEditCompleted.Size = new System.Drawing.Size(100, 20);
            this._TaskEditCompleted.TabIndex = 5;
            // 
            // _TaskEditStatus
            // 
            this._TaskEditStatus.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._TaskEditStatus.FormattingEnabled = true;
            this._TaskEditStatus.Items.AddRange(new object[] {
            "Active",
            "Completed",
            "Proposed",
            "Implemented",
            "Verified"});
            this._TaskEditStatus.Location = new System.Drawing.Point(394, 19);
            this._TaskEditStatus.Name = "_TaskEditStatus";
            this._TaskEditStatus.Size = new System.Drawing.Size(121, 21);
            this._TaskEditStatus.TabIndex = 4;
            // 
            // _TaskSaveBtn
            // 
            this._TaskSaveBtn.Location = new System.Drawing.Point(521, 18);
            this._TaskSaveBtn.Name = "_TaskSaveBtn";
            this._TaskSaveBtn.Size = new System.Drawing.Size(75, 23);
            this._TaskSaveBtn.TabIndex = 3;
            this._TaskSaveBtn.Text = "Save Changes";
            this._TaskSaveBtn.UseVisualStyleBackColor = true;
            this._TaskSaveBtn.Click += new System.EventHandler(this._TaskSaveBtn_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(347, 23);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(40, 13);
            this.label4.TabIndex = 2;
            this.label4.Text = "Status:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(171, 23);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(60, 13);
            this.label3.TabIndex = 1;
            this.label3.Text = "Completed:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(7, 23);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(50, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Estimate:";
            // 
            // _btnRefreshTasks
            // 
            this._btnRefreshTasks.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._btnRefreshTasks.Location = new System.Drawing.Point(612, 243);
            this._btnRefreshTasks.Name = "_btnRefreshTasks";
            this._btnRefreshTasks.Size = new System.Drawing.Size(125, 23);
            this._btnRefreshTasks.TabIndex = 3;
            this._btnRefreshTasks.Text = "Refresh Tasks";
            this._btnRefreshTasks.UseVisualStyleBackColor = true;
            this._btnRefreshTasks.Click += new System.EventHandler(this._btnRefreshTasks_Click);
            // 
            // _StatusProgress
            // 
            this._StatusProgress.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._StatusProgress.Location = new System.Drawing.Point(612, 272);
            this._StatusProgress.Name = "_StatusProgress";
            this._StatusProgress.Size = new System.Drawing.Size(125, 23);
            this._StatusProgress.TabIndex = 4;
            // 
            // TasksControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._StatusProgress);
            this.Controls.Add(this._btnRefreshTasks);
            this.Controls.Add(this._TaskEditGroup);
            this.Controls.Add(this._TaskView);
            this.Controls.Add(this.groupBox1);
            this.Name = "TasksControl";
            this.Size = new System.Drawing.Size(746, 300);
            this.Load += new System.EventHandler(this.TasksControl_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._TaskView)).EndInit();
            this._TaskEditGroup.ResumeLayout(false);
            this._TaskEditGroup.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Stores the automation object; until this is called, GetOutputPane returns null and
        /// requests carry a bare User-Agent.
        /// </summary>
        internal void SetDTE(DTE2 dte)
        {
            _dte = dte;
        }

        /// <summary>
        /// Finds the output window through DTE, scans its panes for one named for the plug-in (the
        /// last match wins) and creates and activates that pane if none exists. Returns null when
        /// there is no DTE or any step throws, and callers then fall back to Trace.
        /// </summary>
        private OutputWindowPane GetOutputPane()
        {
            OutputWindowPane pane = null;
            try
            {
                if (_dte != null)
                {
                    OutputWindow outputWindow = (OutputWindow)_dte.Windows.Item(EnvDTE.Constants.vsWindowKindOutput).Object;
                    if (outputWindow != null)
                    {
                        foreach (OutputWindowPane p in outputWindow.OutputWindowPanes)
                        {
                            if (p.Name == "ExtremePlanner")
                            {
                                pane = p;
                            }
                        }

                        if (pane == null)
                        {
                            pane = outputWindow.OutputWindowPanes.Add("ExtremePlanner");
                            // Activation happens only when the pane is first created, so later
                            // writes do not switch the visible pane.
                            pane.Activate();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are only printed to the console; the method still returns, with pane
                // null or with a pane already found.
                Console.WriteLine(e.ToString());
            }

            return pane;
        }

        /// <summary>
        /// Writes an empty string; the only effect is that GetOutputPane runs, which creates the
        /// pane if it does not exist yet.
        /// </summary>
        private void DumpOutputToOutputPane()
        {
            WriteOutput("");
        }

        /// <summary>
        /// Writes a newline, used after exception text so the next entry starts on its own line.
        /// </summary>
        private void WriteOutput()
        {
            WriteOutput("\n");
        }

        /// <summary>
        /// Looks the pane up again on each call, so output goes to the pane once DTE is set and to
        /// Trace.Write before that.
        /// </summary>
        private void WriteOutput(string output)
        {
            OutputWindowPane pane = GetOutputPane();
            if (pane != null)
            {
                pane.OutputString(output);
            }
            else
            {
                Trace.Write(output);
            }
        }

        #endregion


        #region Properties:

        // Get the location of the ExtremePlanner service
        private string ServiceUrl
        {
            // Any exception from RegistryConfig is swallowed and reported as null; callers treat
            // null and an empty string alike as "no service configured".
            get
            {
                try
                {
                    return RegistryConfig.GetValue("ServiceUrl");
                }
                catch (Exception)
                {
                    // fall through and return NULL
                }

                return null;
            }

            // Written as given, with no trailing slash added; the request builders add the slash
            // when they read the value.
            set
            {
                RegistryConfig.SetValue("ServiceUrl", value);
            }
        }

        /// <summary>
        /// Same null-on-failure pattern as ServiceUrl; the value is URL-encoded each time it goes
        /// into a request query.
        /// </summary>
        private string LoginName
        {
            get
            {
                try
                {
                    return RegistryConfig.GetValue("Username");
                }
                catch (Exception)
                {
                    // fall through and return NULL
                }

                return null;
            }

            set
            {
                RegistryConfig.SetValue("Username", value);
            }
        }

        /// <summary>
        /// Free text that shapes the task query in UpdateTasks: "My Tasks Only" sends an empty
        /// assigned parameter, null or "All Tasks" sends none, and any other value is sent as the
        /// assigned parameter.
        /// </summary>
        private string TasksFilter
        {
            get
            {
                try
                {
                    return RegistryConfig.GetValue("TaskDisplay");
                }
                catch (Exception)
                {
                    // fall through and return NULL
                }

                return null;
            }

            set
            {
                RegistryConfig.SetValue("TaskDisplay", value);
            }
        }

        /// <summary>
        /// Name of the project last chosen in the combo box, read back by UpdateProjectsView to
        /// restore the selection after the list is rebuilt.
        /// </summary>
        private string LastProject
        {
            get
            {
                try
                {
                    return RegistryConfig.GetValue("LastProject");
                }
                catch (Exception)
                {
                    // fall through and return NULL
                }

                return null;
            }

            set
            {
                // A null selection is stored as NULL_PROJECT, so after one null write the getter
                // returns that marker, not null.
                if (value == null)
                {
                    RegistryConfig.SetValue("LastProject", NULL_PROJECT);
                }
                else
                {
                    RegistryConfig.SetValue("LastProject", value);
                }
            }
        }

        /// <summary>
        /// Stored encrypted through the Crypto helper and decrypted on read; it returns null when
        /// nothing is stored or when reading or decrypting throws.
        /// </summary>
        private string Password
        {
            get
            {
                try
                {
                    string encryptedPassword = RegistryConfig.GetValue("Password");
                    if (encryptedPassword != null)
                    {
                        return SolvoTro.XPL.Crypto.Decrypt(encryptedPassword);
                    }
                }
                catch (Exception)
                {
                    // fall through and return NULL
                }
                return null;
            }

            set
            {
                // Encrypts before storing, so the clear-text value never reaches RegistryConfig.
                RegistryConfig.SetValue("Password", SolvoTro.XPL.Crypto.Encrypt(value));
            }
        }

        #endregion

        #region Assumably External Callbacks

        // XML project doc B)
        //
        //	<projects>
        //	    <project>
        //		    <name>EPlugin</name>
        //		    <id>1</id> 
        //	    </project>
        //	</projects>
        //
        internal void ReadProjects(XmlTextReader xt)
        {
            // Streams through the XML, collecting name, id and description between a project start
            // and end tag. At the end tag it updates an existing entry with the same ID in place
            // or appends a new one, so reloading the same list does not duplicate projects. For
            // example, with ID "1" already listed, a project with id 1 and a new name only renames
            // that entry. Projects missing a name or an id are dropped.
            try
            {
                string projectName = null;
                string projectID = null;
                string projectDescription = null;
                while (xt.Read())
                {
                    if (xt.IsStartElement())
                    {
                        // <project>
                        if (xt.LocalName == "project")
                        {
                            // clear our state (extra safe)
                            projectName = null;
                            projectID = null;
                            projectDescription = null;
                        }

                        // <name>EPlugin</name>
                        else if (xt.LocalName == "name")
                        {
                            // ReadString returns the element's text content and moves the reader
                            // past it.
                            projectName = xt.ReadString();
                        }

                        // <id>1</id> 
                        else if (xt.LocalName == "id")
                        {
                            projectID = xt.ReadString();
                        }

                        // <description>EPlugin</description>
                        else if (xt.LocalName == "description")
                        {
                            projectDescription = xt.ReadString();
                        }
                    }

                    // </project>
                    else if (xt.NodeType == XmlNodeType.EndElement && xt.LocalName == "project")
                    {
                        // make sure we have is a valid item. then add it
                        if (projectName != null && projectID != null)
                        {
                            // we need to find the first matching item and update - not add another
                            bool found = false;
                            // Linear search by ID; the first matching entry is updated and the
                            // search stops.
                            for (int i = 0; i < _Projects.Count; i++)
                            {
                                ProjectListItem p = _Projects[i];
                                if (p.ID == projectID)
                                {
                                    p.Name = projectName;
                                    p.Description = projectDescription;
                                    found = true;
                                    break;
                                }
                            }

                            // if we didn't find one, add it to the list
                            if (!found)
                            {
                                _Projects.Add(new ProjectListItem(projectName, projectID, projectDescription));
                            }

                            // clear our state for next time around
                            projectName = null;
                            projectID = null;
                            projectDescription = null;
                        }
                    }

                    // </projects>
                    else if (xt.NodeType == XmlNodeType.EndElement && xt.LocalName == "projects")
                    {
                        // Stops at the closing projects tag, leaving anything after it unread.
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // On a parse error, projects already merged stay in _Projects and the error goes
                // to the output pane.
                WriteOutput(e.ToString());
                WriteOutput();
            }
        }

        // XML task doc B)
        //
        //	<tasks>
        //	    <task>
        //		    <id>1</id>
        //		    <name>XML API called to retrieve list</name>
        //		    <description>Need some XML API provided to retrieve the list of tasks and status associated with various projects.</description>
        //		    <storyId>26</storyId>
        //		    <status>Completed</status>
        //		    <estimate>2.0</estimate>
        //		    <completed>2.0</completed>
        //	    </task>
        //	</tasks>
        //
        internal DataTable ReadTasks(XmlTextReader xt)
        {
            // the task view is bound to our table, so invoke back to the parent thread
            if (InvokeRequired)
            {
                // The grid is bound to _TaskData, so filling it must happen on the UI thread; from
                // a worker this re-invokes itself through Invoke, which blocks until the UI thread
                // has run it, and returns the same result.
                return (DataTable)this.Invoke(new ReadTasksDelegate(ReadTasks), new object[] { xt });
            }

            // Any exception while parsing is logged and the method returns null, leaving whatever
            // rows were already added in _TaskData.
            try
            {
                // clear our cached status state
                _StatusCodeList.Clear();
                // Status data is rebuilt from each reply, so statuses missing from the newest
                // document drop out of the combo.
                _StatusCodes.Clear();

                // create or recycle our table object
                DataColumn column;
                // The first call builds six string columns named to match the grid's
                // DataPropertyName values; later calls only clear rows, keeping the schema and the
                // grid's binding.
                if (_TaskData == null)
                {
                    _TaskData = new DataTable();

                    // ID
                    column = new DataColumn("id");
                    column.DataType = System.Type.GetType("System.String");
                    column.Caption = "ID";
                    _TaskData.Columns.Add(column);

                    // Task
                    column = new DataColumn("name");
                    column.DataType = System.Type.GetType("System.String");
                    column.Caption = "Task";
                    _TaskData.Columns.Add(column);

                    // User Story
                    column = new DataColumn("story");
                    column.DataType = System.Type.GetType("System.String");
                    column.Caption = "User Story";
                    _TaskData.Columns.Add(column);

                    // Estimated
                    column = new DataColumn("estimate");
                    column.DataType = System.Type.GetType("System.String");
                    column.Caption = "Estimated";
                    _TaskData.Columns.Add(column);

                    // Completed
                    column = new DataColumn("completed");
                    column.DataType = System.Type.GetType("System.String");
                    column.Caption = "Completed";
                    _TaskData.Columns.Add(column);

                    // Status
                    column = new DataColumn("status");
                    column.DataType = System.Type.GetType("System.String");
                    column.Caption = "Status";
                    _TaskData.Columns.Add(column);
                }
                else
                {
                    _TaskData.Rows.Clear();
                }

                // get a reference to our table object for faster performance
                DataTable table = _TaskData;

                // Top-level loop: a states block and each task element are handled by nested loops
                // that read up to their own end tag, so the outer loop resumes after that element.
                while (xt.Read())
                {
                    if (xt.IsStartElement())
                    {
                        // Reads each status entry's name and id and stores the pair at the status
                        // end tag; for example, a status with name "Active" and id 3 gives
                        // _StatusCodes["Active"] = "3" and adds "Active" to the list.
                        if (xt.LocalName == "states")
                        {
                            // <status> loop
                            string name = null;
                            string value = null;

                            while (xt.Read())
                            {
                                // <states>
                                if (xt.IsStartElement())
                                {
                                    if (xt.LocalName == "name")
                                    {
                                        name = xt.ReadString();
                                    }

                                    else if (xt.LocalName == "id")
                                    {
                                        value = xt.ReadString();
                                    }
                                }

                                // </status>
                                else if (xt.NodeType == XmlNodeType.EndElement && xt.LocalName == "status")
                                {
                                    // add the key/value to our dictionary
                                    _StatusCodes[name] = value;
                                    // The list keeps document order for the combo; the dictionary
                                    // is used only for the name-to-id lookup when saving.
                                    _StatusCodeList.Add(name);

                                    name = null;
                                    value = null;
                                }

                                // </states>
                                else if (xt.NodeType == XmlNodeType.EndElement && xt.LocalName == "states")
                                {
                                    // The states block ends here; control returns to the outer
                                    // loop for the task elements.
                                    break;
                                }
                            }
                        }

                        // <task>
                        else if (xt.LocalName == "task")
                        {
                            // Each task fills both a grid row and an EPTaskItem; storyId, assigned
                            // and description go only to the item, which the tooltip, double-click
                            // and selection code read later.
                            DataRow row = table.NewRow();
                            EPTaskItem taskItem = new EPTaskItem();

                            while (xt.Read())
                            {
                                if (xt.IsStartElement())
                                {
                                    switch (xt.LocalName)
                                    {
                                        case "id":
                                            taskItem.ID = xt.ReadString();
                                            row["id"] = taskItem.ID;
                                            break;

                                        case "storyId":
                                            taskItem.StoryID = xt.ReadString();
                                            break;

                                        case "assigned":
                                            taskItem.Assigned = xt.ReadString();
                                            break;

                                        case "description":
                                            taskItem.Description = xt.ReadString();
                                            break;

                                        case "name":
                                            taskItem.Name = xt.ReadString();
                                            row["name"] = taskItem.Name;
                                           break;

                                        case "story":
                                            taskItem.Story = xt.ReadString();
                                            row["story"] = taskItem.Story;
                                            break;

                                        case "status":
                                            taskItem.Status = xt.ReadString();
                                           row["status"] = taskItem.Status;
                                            break;

                                        case "estimate":
                                            taskItem.Estimate = xt.ReadString();
                                            row["estimate"] = taskItem.Estimate;
                                            break;

                                        case "completed":
                                            taskItem.Completed = xt.ReadString();
                                           row["completed"] = taskItem.Completed;
                                            break;
									}
								}

                                // </task>
                                else if (xt.NodeType == XmlNodeType.EndElement && xt.LocalName == "task")
                                {
                                    break;
                                }
							}
							
							// add the new row to the table control
							table.Rows.Add(row);

                            // The row goes into the table first, then the item is cached under its
                            // ID; if the ID repeats, the table gets a second row while the
                            // dictionary keeps only the later item.
                            _Tasks[taskItem.ID] = taskItem;
                        }
                    }

                    // </tasks>
                    else if (xt.NodeType == XmlNodeType.EndElement && xt.LocalName == "tasks")
                    {
                        // Stops at the closing tasks tag; the table is returned with all rows
                        // parsed so far.
                        break;
                    }
                }

                // trade in our table data
                return table;
            }
            catch (Exception e)
            {
                WriteOutput(e.ToString());
                WriteOutput();
            }

            // Reached only after an exception inside the try block.
            return null;
        }

        /// <summary>
        /// Logs in through the service's login page with the URL-encoded user name and password and
        /// turns the Set-Cookie header into a Cookie, or returns null on a 401 or any exception.
        /// Each part of the header split on ';' that has an '=' is read as key and value; "Path"
        /// sets the path and every other pair overwrites the name and value, so the last non-Path
        /// pair wins. For example, "sid=abc; Path=/" gives Cookie("sid", "abc", "/", host).
        /// </summary>
        private Cookie AuthenticateUser()
        {
            string url = ServiceUrl;

            // add a trailing '/' if we don't have one
            if (url != null && url.Length > 0 && url[url.Length - 1] != '/') url += "/";

            url = String.Format("{0}api/_login.jsp?user={1}&pwd={2}", url, WebUtility.UrlEncode(LoginName), WebUtility.UrlEncode(Password));
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                // Asks for the connection to close after this single request.
                req.KeepAlive = false;

                HttpWebResponse res = null;
                try
                {
                    res = (HttpWebResponse)req.GetResponse();
                    if (res.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        WriteOutput("Invalid username and/or password for the ExtremePlanner service URL.");
                        return null;
                    }

                    // result: path=/sessionName=e78d11d8014701000000786dfc41e0cb
                    string[] ss = res.Headers["Set-Cookie"].Split(';');

                    string cookie = null;
                    string value = null;
                    string path = null;
                    // The cookie domain comes from the host that was contacted, not from the
                    // header.
                    string domain = req.RequestUri.Host;

                    // parse out our cookie components (i.e. cookie=value; path=/folder; domain=.example.com)
                    foreach (string s in ss)
                    {
                        // flags such as HttpOnly carry no value, and we don't use them
                        if (s.IndexOf('=') < 0) continue;

                        string key = s.Substring(0, s.IndexOf('=')).Trim();
                        string val = s.Substring(s.IndexOf('=') + 1).Trim();

                        // get the path - when it shows up, it is LAST, so our cookie is already obtained
                        if (key == "Path")
                        {
                            path = val;
                        }

                        // everything else is the cookie name followed by any attributes and since we aren't
                        // using those, just pick up the last one
                        else
                        {
                            cookie = key;
                            value = val;
                        }
                    }

                    // add the cookie (overwriting ones that came down with the same value)
                    return new Cookie(cookie, value, path, domain);
                }
                finally
                {
                    // The finally block closes the response on every path, including the early 401
                    // return.
                    if (res != null)
                    {
                        res.Close();
                    }
                }
            }
            catch (Exception e)
            {
                // Network failures, HTTP error statuses raised as exceptions and a missing
                // Set-Cookie header all end here and return null.
                WriteOutput("Error while authenticating with the ExtremePlanner service URL.");
                WriteOutput(e.ToString());
                return null;
            }
        }

        // UpdateStatus will update the progress indicator using its current value out of its maximum value. This
        // is so you can have two threads updating, one at half the time as the other and this indicator will handle
        // them properly.
        //
        // int ival: the current value
        // int imax: the max value
        private void UpdateStatus(int ival, int imax, string msg)
        {
            // if we can't, invoke back to the parent thread
            if (InvokeRequired)
            {
                // Invoke blocks the worker until the UI thread has applied the update.
                this.Invoke(new StatusUpdateDelegate(UpdateStatus), new object[] {ival, imax, msg });
                return;
            }

            // turn on or off our progress indicator
            if (ival > 0)
            {
                // The bar shows only for a positive value; (1, 2) shows it half full and (0, 2)
                // hides it, which is how callers mark the start and end of work.
                _StatusProgress.Visible = true;
            }
            else
            {
                _StatusProgress.Visible = false;
            }

            // this will always end at the maximum value - just update progress
            _StatusProgress.Maximum = imax;
            _StatusProgress.Minimum = 0;
            // Maximum is set before Value because the bar throws if Value is set outside Minimum
            // to Maximum; for example, Value 2 while Maximum is still 1 would fail.
            _StatusProgress.Value = ival;
        }

		// UpdateProjectsView: rebuild the project UI list (in the proper thread's context)
		private void UpdateProjectsView()
		{
			// if we can't, invoke back to the parent thread
			if (InvokeRequired)
			{
				// Called from the project worker thread, so it marshals itself onto the UI thread
				// before touching the combo box.
				this.Invoke(new MethodInvoker(UpdateProjectsView));
                return;
			}

            // clean up our list
            _ProjectList.Items.Clear();

            // populate the list
            for (int i = 0; i < _Projects.Count; i++)
			{
                ProjectListItem p = _Projects[i];
				// Names go in the same order as _Projects, keeping combo index i matched to
				// _Projects[i].
				_ProjectList.Items.Add(p.Name);
			}

            // try to see if the last one we selected stuck around - this way
            // our default selection will be set properly

            string lastProject = this.LastProject;
            if (lastProject != null && lastProject != NULL_PROJECT)
            {
                // Restores the last project by exact name match; for example, LastProject "Alpha"
                // with items [Beta, Alpha] selects index 1. Setting SelectedIndex raises
                // SelectedIndexChanged, which saves LastProject again and starts a task fetch.
                int index = _ProjectList.FindStringExact(lastProject);
                if (index > -1)
                {
                    _ProjectList.SelectedIndex = index;
                }
                else if (_ProjectList.Items.Count == 1)
                {
                    // If the saved name is not found, only a list with a single entry gets a
                    // selection; with two or more unmatched items nothing is selected and no tasks
                    // load.
                    _ProjectList.SelectedIndex = 0;
                }
            }
            else if (_ProjectList.Items.Count == 1)
            {
                _ProjectList.SelectedIndex = 0;
            }
        }

        // do the asynchronous response mechanism so this doesn't block the UI thread
        private void DoProjectResponse(object req)
        {
            // Runs on a thread-pool thread, so the blocking GetResponse does not freeze the IDE;
            // ReadProjects runs here on the worker thread, and only UpdateProjectsView moves to
            // the UI thread.
            HttpWebRequest webreq = (HttpWebRequest)req;

            try
            {
                HttpWebResponse webres = null;

                // make the call
                try
                {
                    webreq.KeepAlive = false;

                    // Keep-alive is turned off before sending, so each request uses its own
                    // connection.
                    webres = (HttpWebResponse) webreq.GetResponse();

                    // did we get horked? (also do we have unauthorized access?)
                    if (webres.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        WriteOutput("You are not authorized to get the list of projects.");
                        WriteOutput();

                        // On 401 the method returns from inside the try, so the finally still
                        // closes the response, but the list is not redrawn and the progress bar is
                        // not changed.
                        MessageBox.Show("You are not authorized to get the list of projects.");
                        return;
                    }

                    // we have something - get it going into the UI - we need to do better error 
                    // checking here!
                    XmlTextReader xtRead = new XmlTextReader(webres.GetResponseStream());
                    // The XML is parsed straight from the response stream, before the finally
                    // block closes the response.
                    ReadProjects(xtRead);
                }
                finally
                {
                    // shut it down and clean up
                    if (webres != null)
                    {
                        // Closing the response also releases its stream and connection.
                        webres.Close();
                    }
                }

                // update the project view
                UpdateProjectsView();
                // Leaves the bar visible at half; the following task fetch hides it when it
                // finishes.
                UpdateStatus(1, 2, "Projects Updated");
            }
            catch (Exception e)
            {
                // Failures from the request, the parse or the UI update all land here and go to
                // the output pane only, with no dialog.
                WriteOutput("Error while requesting the ExtremePlanner tasks for selected project.");
                WriteOutput(e.ToString());
            }
        }

		// UpdateProjects: go query the ExtremePlanner service and update the UI as it responds
		private void UpdateProjects()
		{
			// if we can't, invoke back to the parent thread
			if (InvokeRequired)
			{
				// Marshals to the UI thread first, so the settings reads and request setup run
				// there and only the network wait is handed to the thread pool.
				this.Invoke(new MethodInvoker(UpdateProjects));
                return;
			}

			// get our ServiceUrl
			string serviceUrl = this.ServiceUrl;
            // With no service configured it returns without any request or message.
            if (serviceUrl == null || serviceUrl.Length == 0)
            {
                // no service url?!? well, then we aren't trying so go away...
                return;
			}
			else if (serviceUrl[serviceUrl.Length -1] != '/')
			{
				// Adds the slash so the endpoint path can be appended directly; a base ending in
				// "/" is left as is.
				serviceUrl += "/";
			}

			// copy it off because we don't need to keep it open too long...
			string baseUrl = serviceUrl;

			try
			{
                // build our URL to hit the service
                serviceUrl = String.Format("{0}api/get_projects.jsp?user={1}&pwd={2}", baseUrl, WebUtility.UrlEncode(this.LoginName), WebUtility.UrlEncode(this.Password));

                // connect via HTTP GET and get the response stream for parsing
                HttpWebRequest webreq = (HttpWebRequest)HttpWebRequest.Create(serviceUrl);
                if (_dte != null)
                {
                    // The User-Agent carries the IDE version from DTE when one is set.
                    webreq.UserAgent = "EP-VisualStudio " + _dte.Version;
                }
                else
                {
                    webreq.UserAgent = "EP-VisualStudio ";
                }

                // use a thread pool to do our processing asynchronously from our UI thread
                ThreadPool.QueueUserWorkItem(new WaitCallback(DoProjectResponse), webreq);
            }
            catch (Exception e)
            {
                // Errors raised while building the request are caught here; errors from the
                // response are handled in DoProjectResponse.
                WriteOutput("Error while requesting the ExtremePlanner projects.");
                WriteOutput(e.ToString());
            }
            return;
        }

        // UpdateTaskView: rebuild the status pull-down and populate the task view
        private void UpdateTaskView()
        {
            // if we can't, invoke back to the parent thread
            if (InvokeRequired)
            {
                // Marshals to the UI thread because it rebinds the grid and rebuilds the status
                // combo.
                this.Invoke(new MethodInvoker(UpdateTaskView));
                return;
            }

            // build the state ui list
            _TaskEditStatus.Items.Clear();
            foreach (string item in _StatusCodeList)
            {
                // Refilling the combo clears its selection; UpdateSelection below sets it again
                // from the selected task.
                _TaskEditStatus.Items.Add(item);
            }

            // bind our task data
            _TaskView.DataSource = _TaskData;

            // Keeps the edit boxes in step with whichever row the grid selects after binding.
            UpdateSelection();
        }

        // do the asynchronous response mechanism so this doesn't block the UI thread
        private void DoTaskResponse(object req)
        {
            // Only one task response is read and bound at a time; a second queued fetch waits on
            // the lock and then replaces the table's rows.
            HttpWebRequest webreq = (HttpWebRequest)req;
            try
            {
                lock (_TaskMutex)
                {
                    HttpWebResponse webres = null;
                    try
                    {
                        // Keep-alive is turned off before sending, as in the other requests.
                        webreq.KeepAlive = false;

                        // make the call
                        webres = (HttpWebResponse)webreq.GetResponse();

                        // did we get horked? (also do we have unauthorized access?)
                        if (webres.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            WriteOutput("You are not authorized to get the list of tasks for the selected project.");

                            // This return happens inside the lock, so the finally still closes the
                            // response, but the progress bar is not reset.
                            MessageBox.Show("You are not authorized to access the selected project.");
                            return;
                        }

                        // we have something - get it going into the UI - we need
                        // to do better error checking here!
                        ReadTasks(new XmlTextReader(webres.GetResponseStream()));

                        // update the task list view
                        UpdateTaskView();
                    }
                    finally
                    {
                        // shut it down and clean up
                        if (webres != null)
                        {
                            webres.Close();
                        }
                    }
                }
                // Hides the progress bar after the lock is released, ending the indicator started
                // by the refresh and configuration paths.
                UpdateStatus(0, 2, "Tasks Updated");
            }
            catch (Exception e)
            {
                // Any failure in the fetch, the parse or the binding is shown as a dialog and the
                // bar is hidden.
                MessageBox.Show(e.Message);
                UpdateStatus(0, 2, "Error");
            }
        }

        // UpdateTasks: go query the ExtremePlanner service and update the UI as it responds
        private void UpdateTasks()
        {
            // if we can't, invoke back to the parent thread
            if (InvokeRequired)
            {
                // Marshals to the UI thread because it reads the project combo's selection.
                this.Invoke(new MethodInvoker(UpdateTasks));
                return;
            }

            // get our ServiceUrl
            string serviceUrl = ServiceUrl;
            // With no service configured it returns without clearing the grid.
            if (serviceUrl == null || serviceUrl.Length == 0)
            {
                // no service url?!? well, then we aren't trying so go away...
                return;
            }
            else if (serviceUrl[serviceUrl.Length - 1] != '/')
            {
                serviceUrl += "/";
            }

            // copy it off because we don't need to keep it open too long...
            string baseUrl = serviceUrl;

            // get the current project selection
            if (_ProjectList.SelectedIndex > -1)
            {
                try
                {
                    // get our currently selected project
                    int index = _ProjectList.SelectedIndex;
                    // Relies on the combo and _Projects sharing the same order; see
                    // UpdateProjectsView.
                    ProjectListItem project = _Projects[index];

                    // build our URL to hit the service
                    serviceUrl = String.Format("{0}api/get_tasks.jsp?projectId={1}&user={2}&pwd={3}", baseUrl, project.ID, WebUtility.UrlEncode(this.LoginName), WebUtility.UrlEncode(this.Password));

                    // append our filter parameters
                    if (TasksFilter == "My Tasks Only")
                    {
                        // "My Tasks Only" sends the assigned parameter with an empty value, unlike
                        // "All Tasks" or null, which send none.
                        serviceUrl += "&assigned=";
                    }
                    else if (TasksFilter != null && TasksFilter != "All Tasks")
                    {
                        // Any other filter text is appended unencoded as the assigned value; for
                        // example, a filter "kim" adds "&assigned=kim".
                        serviceUrl = serviceUrl + "&assigned=" + TasksFilter;
                    }

                    // connect via HTTP GET and get the response stream for parsing
                    HttpWebRequest webreq = (HttpWebRequest)HttpWebRequest.Create(serviceUrl);
                    if (_dte != null)
                    {
                        webreq.UserAgent = "EP-VisualStudio " + _dte.Version;
                    }
                    else
                    {
                        webreq.UserAgent = "EP-VisualStudio ";
                    }

                    // use a thread pool to do our processing asynchronously from our UI thread
                    ThreadPool.QueueUserWorkItem(new WaitCallback(DoTaskResponse), webreq);
                }
                catch (Exception e)
                {
                    // Only failures while building the request are logged here; the selected
                    // item's text names the project in the message.
                    WriteOutput("Error while requesting the ExtremePlanner tasks for project '" + _ProjectList.SelectedItem + "'.");
                    WriteOutput(e.ToString());
                }
            }
            else if (_TaskData != null)
            {
                // With no project selected, the grid is emptied, which is also what
                // DoConfigurationChanged relies on after it clears the project list.
                _TaskData.Rows.Clear();
            }
            return;
        }

        // UpdateSelection: make sure the status view is in sync with what is currently selected. this
        // is called after the task view is rebuilt or the selection changes (or is empty)
        private void UpdateSelection()
        {
            if (this.InvokeRequired)
            {
                // Marshals to the UI thread so UpdateTaskView and the grid's selection event can
                // both call it.
                this.Invoke(new MethodInvoker(UpdateSelection));
                return;
            }

            try
            {
                // check for a selection in the task view
                if (_TaskView.SelectedRows != null && _TaskView.SelectedRows.Count > 0)
                {
                    // get the selected row
                    DataGridViewRow row = _TaskView.SelectedRows[0];

                    // get the task id of that row
                    string id = (string) row.Cells["_TaskID"].Value;
                    // The ID cell may be empty or absent from _Tasks; in either case the edit
                    // boxes keep their earlier contents.
                    if (id != null && id.Length > 0)
                    {
                        // did we find our item in our dictionary object?
                        if (_Tasks.ContainsKey(id))
                        {
                            // get the item so we can get the data
                            EPTaskItem item = _Tasks[id];
                            if (item != null)
                            {
                                // tag line description
                                _TaskEditEstimate.Text = item.Estimate;
                                _TaskEditCompleted.Text = item.Completed;
                                // The status is chosen by its text, so it only shows if that name
                                // is among the combo's items built from the states block.
                                _TaskEditStatus.SelectedItem = item.Status;
                                _TaskEditGroup.Text = String.Format("Task Update: [{0}] {1}", item.ID, item.Name);
                            }
                        }
                    }
                }

                // clear everything out if we have nothing selected
                else
                {
                    _TaskEditEstimate.Text = String.Empty;
                    _TaskEditCompleted.Text = String.Empty;
                    // With no row selected, the boxes are blanked and the first status is
                    // selected.
                    _TaskEditStatus.SelectedIndex = 0;
                    _TaskEditGroup.Text = "Task Update";
                }
            }
            catch (Exception e)
            {
                // Any exception while syncing, for example from the string cast of the ID cell, is
                // logged instead of reaching the event caller.
                WriteOutput(e.ToString());
                WriteOutput();
            }
        }

        // UpdateState: updates the ExtremePlanner\Projects table and the ExtremePlanner\Tasks table
		public void UpdateState()
		{
			// Public entry used on load; it starts only the project fetch, and tasks follow once a
			// project becomes selected.
			try
			{
				UpdateProjects();
			}
			catch (Exception e)
			{
                WriteOutput(e.ToString());
                WriteOutput();
			}
		}

        #endregion

        #region Event Handlers

        // _ConfigureBtn_Click: used to pop our the configuration dialog
        private void _ConfigureBtn_Click(object sender, System.EventArgs e)
        {
            // Fills the form from the stored settings (the password as the placeholder), then
            // saves only changed values on OK. A changed user name or URL sets updateAuth, which
            // makes the follow-up step log in again and reload projects; a password or filter
            // change alone only reloads tasks.
            try
            {
                // create our form populated with our current values
                ConfigureForm form = new ConfigureForm();
                form.Username = this.LoginName;
                form.ServiceUrl = this.ServiceUrl;
                form.Password = DEFAULT_PASSWORD; // form will overwrite
                form.TaskDisplay = this.TasksFilter;

                // display so the user can change it
                DialogResult result = form.ShowDialog();
                if (result == DialogResult.OK)
                {
                    // check for significant changes (to drive proper threading)
                    bool updateAuth = false;
                    // Each comparison reads the stored value again through its property, so a
                    // failed read (null) counts as changed when the form has a value.
                    if (LoginName != form.Username)
                    {
                        LoginName = form.Username;
                        updateAuth = true;
                    }

                    if (ServiceUrl != form.ServiceUrl)
                    {
                        ServiceUrl = form.ServiceUrl;
                        updateAuth = true;
                    }

                    // the task display is not significant for authentication, but
                    // does require a refresh
                    TasksFilter = form.TaskDisplay;

                    // update our password here to encrypt it - we also don't want to 
                    // write out the decrypted password at any time
                    if (form.Password != DEFAULT_PASSWORD)
                    {
                        Password = form.Password;
                    }

                    // Value 0 keeps the bar hidden; the maximum is 2 when projects will reload as
                    // well as tasks, 1 otherwise.
                    UpdateStatus(0, updateAuth ? 2 : 1, "Updating Projects and Tasks");

                    // always proceed with updating the tasks
                    ThreadPool.QueueUserWorkItem(new WaitCallback(DoConfigurationChanged), updateAuth);
                }
            }
            catch (Exception ex)
            {
                WriteOutput(ex.ToString());
                WriteOutput();
            }
        }

        // do the asynchronous response mechanism so this doesn't block the UI thread
        private void DoConfigurationChanged(object state)
        {
            // if we can't, invoke back to the parent thread
            if (InvokeRequired)
            {
                // Invoke blocks the pool thread while the UI thread does the work, including the
                // blocking login request.
                this.Invoke(new WorkItemDelegate(DoConfigurationChanged), new object[] { state });
                return;
            }

            // every time, clear out old items
            if (_TaskView.DataSource != null)
            {
                ((DataTable)_TaskView.DataSource).Rows.Clear();
            }
            // Clears the grid rows, the task cache and the edit boxes on every configuration
            // change, so no task from the old settings stays visible.
            _Tasks.Clear();

            _TaskEditEstimate.Text = String.Empty;
            _TaskEditCompleted.Text = String.Empty;
            _TaskEditStatus.SelectedIndex = 0;
            _TaskEditGroup.Text = "Task Update";

            bool updateAuth = ((bool)state);
            if (updateAuth)
            {
                // clear our project items
                _ProjectList.Items.Clear();
                // Clearing the combo leaves it with no selection, so the UpdateTasks call below
                // only empties the grid; tasks load later when UpdateProjectsView selects a
                // project and its selection event starts a fetch.
                _Projects.Clear();

                // slam our cookie
                Cookie cookie = this.AuthenticateUser();
                if (cookie == null)
                {
                    MessageBox.Show("The login credentials you provided are not valid.");
                    return;
                }

                UpdateStatus(0, 2, "Updating Projects");

                // update our project list
                UpdateProjects();
            }

            // update our task list
            UpdateStatus(1, 2, "Updating Tasks");
            // Without a login change this fetches tasks for the project still selected, now using
            // the new URL, credentials and filter.
            UpdateTasks();
        }

		// _ProjectRefreshBtn_Click: allow the user to refresh the state of the projects (and thus tasks)
		private void _ProjectRefreshBtn_Click(object sender, System.EventArgs e)
		{
            // The flag covers only the span of these two synchronous calls on the UI thread.
            _InProjectRefresh = true;

            UpdateProjects();
            // The project fetch is only queued, so this task fetch uses the list and selection
            // already loaded and runs alongside the project fetch.
            UpdateTasks();

            _InProjectRefresh = false;
        }

        // _ProjectList_SelectedIndexChanged: update our task cache to reflect the new project
        private void _ProjectList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Records the new choice by name (null when nothing is selected) so it can be restored
            // after the list is rebuilt.
            LastProject = (string)_ProjectList.SelectedItem;

            if (_TaskData != null)
            {
                // Empties the grid at once so the previous project's tasks are not shown while the
                // new fetch runs.
                _TaskData.Rows.Clear();
            }
            
            if(!_InProjectRefresh)
            {
                // Skipped during the project refresh handler, which starts its own task fetch.
                UpdateTasks();
            }
        }

        // _TaskView_SelectionChanged: the selection changed on the task view
        // so make sure we track it properly
        private void _TaskView_SelectionChanged(object sender, System.EventArgs e)
        {
            // Every change in grid selection, including the selection made when data is rebound,
            // refreshes the edit boxes.
            UpdateSelection();
        }

		//	<task>
		//		<name>XML API called to retrieve list</name>
		//		<description>Need some XML API provided to retrieve the list of tasks and status associated with various projects.</description>
		//		<storyId>26</storyId>
		//		<status>Completed</status>
		//		<estimate>2.0</estimate>
		//		<completed>2.0</completed>
		//	</task>

		private void _TaskSaveBtn_Click(object sender, System.EventArgs e)
		{
			// Both numbers are checked first (completed, then estimate) with decimal.Parse under
			// the current culture, so "2.5" passes and an empty or non-numeric entry shows a
			// message and stops. Only then is the selected task looked up, the status turned into
			// its id and the update sent.
			try
			{
                try
                {
                    // The parsed value is thrown away; the raw text is what goes into the request.
                    decimal.Parse(_TaskEditCompleted.Text);
                }
                catch (Exception)
                {
                    MessageBox.Show("Invalid entry for the task completed field. This must be numeric.");
                    return;
                }

                try
                {
                    decimal.Parse(_TaskEditEstimate.Text);
                }
                catch (Exception)
                {
                    MessageBox.Show("Invalid entry for the task estimate field. This must be numeric.");
                    return;
                }

                // check for a selection in the task view
                if (_TaskView.SelectedRows != null && _TaskView.SelectedRows.Count > 0)
                {
                    // get the selected row
                    DataGridViewRow row = _TaskView.SelectedRows[0];

                    // get the task id of that row
                    string id = (string)row.Cells["_TaskID"].Value;
					// Without a selected row, a usable ID or a cached task, the click does
					// nothing, with no message.
					if (id != null && id.Length > 0)
					{
                        // did we find our item in our dictionary object?
                        if (_Tasks.ContainsKey(id))
						{
							// get the item we can update
                            EPTaskItem item = _Tasks[id];
							if (item != null)
							{
								// get our ServiceUrl
								string serviceUrl = ServiceUrl;
								// With no service configured the save ends silently.
								if (serviceUrl == null || serviceUrl.Length == 0)
								{
									// no service url?!? well, then we aren't trying so go away...
									return;
								}
								else if (serviceUrl[serviceUrl.Length -1] != '/')
								{
									serviceUrl += "/";
								}
				
								// copy it off because we don't need to keep it open too long...
								string baseUrl = serviceUrl;

								try
								{
                                    // convert our status into its appropriate code
                                    string stateId = _StatusCodes[(string)_TaskEditStatus.SelectedItem];

									// build our URL to hit the service
									serviceUrl = String.Format("{0}api/update_task.jsp?taskId={1}&user={2}&pwd={3}&estimated={4}&completed={5}&status={6}", 
										baseUrl, 
										item.ID, 
										WebUtility.UrlEncode(this.LoginName),
										WebUtility.UrlEncode(this.Password),
										_TaskEditEstimate.Text,
										_TaskEditCompleted.Text,
										stateId);

									// connect via HTTP GET and get the response stream for parsing
									HttpWebRequest webreq = (HttpWebRequest)HttpWebRequest.Create(serviceUrl);
                                    // Same User-Agent rule as the fetch requests.
                                    if (_dte != null)
                                    {
                                        webreq.UserAgent = "EP-VisualStudio " + _dte.Version;
                                    }
                                    else
                                    {
                                        webreq.UserAgent = "EP-VisualStudio ";
                                    }


                                    // this is a POST
                                    webreq.Method = "POST";

									// do the request and handle the response
									using (HttpWebResponse webres = (HttpWebResponse) webreq.GetResponse())
									{
										// did we get horked? (also do we have unauthorized access?)
										if (webres.StatusCode == HttpStatusCode.Unauthorized)
										{
											// A 401 returns before the grid is touched, so the row
											// still shows the old values.
											WriteOutput("You are not authorized to update the task named '" + item.Name + ".");
											return;
										}
									}

									// mirror this change locally
                                    row.Cells["_TaskEstimate"].Value = _TaskEditEstimate.Text;
                                    row.Cells["_TaskCompleted"].Value = _TaskEditCompleted.Text;
                                    row.Cells["_TaskStatus"].Value = (string)_TaskEditStatus.SelectedItem;
								}
								catch (Exception ex)
								{
									// Request or lookup failures are shown briefly in a dialog and
									// logged in full with the service URL.
									MessageBox.Show("Failed to update that task. Please check the output window for details.");
									
									WriteOutput("Failed to post update to " + ServiceUrl);
									WriteOutput();
									WriteOutput(ex.ToString());
									WriteOutput();
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Outer catch for failures outside the request block, such as an invalid cast of
				// the ID cell.
				MessageBox.Show("Failed to update that task. Please check the output window for details.");
								
				WriteOutput("Failed to post update to " + ServiceUrl);
				WriteOutput();
				WriteOutput(ex.ToString());
				WriteOutput();
			}
		}
		
        /// <summary>
        /// Loading the control starts the first project fetch.
        /// </summary>
        private void TasksControl_Load(object sender, System.EventArgs e)
	    {
		    UpdateState();
	    }

	    private void _btnRefreshTasks_Click(object sender, System.EventArgs e)
	    {
            // Shows the bar half full; DoTaskResponse hides it when the fetch ends.
            UpdateStatus(1, 2, "Updating Tasks");
            UpdateTasks();
	    }
        #endregion

        private void _TaskView_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Header clicks have a negative row or column index and are ignored.
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
                return;

            DataGridViewRow row = _TaskView.Rows[e.RowIndex];

            // Only the task-name column opens the description; other columns do nothing.
            if (_TaskView.Columns[e.ColumnIndex].Name == "_TaskName")
            {
                string id = (string)row.Cells["_TaskID"].Value;
                if (_Tasks.ContainsKey(id))
                {
                    EPTaskItem taskItem = _Tasks[id];
                    if (taskItem != null)
                    {
                        if (taskItem.Description != null && taskItem.Description.Length > 0)
                        {
                            // Shows the description and the assignee, or "Unassigned" when none
                            // was parsed; a task with an empty description shows no dialog.
                            MessageBox.Show(String.Format("{0}\n\nAssigned To: {1}", taskItem.Description, (taskItem.Assigned == null)?"Unassigned" : taskItem.Assigned), String.Format("Task {0} Description", id));
                        }
                    }
                }
            }
        }

        private void _TaskView_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Header cells have negative indexes and get no tooltip.
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
                return;

            if (_TaskView.Rows.Count >= e.RowIndex && _TaskView.Columns.Count >= e.ColumnIndex)
            {
                DataGridViewRow row = _TaskView.Rows[e.RowIndex];

                // Only name cells get a tooltip, set to the cached task's description each time
                // the cell is formatted, so it follows the latest fetch.
                if (_TaskView.Columns[e.ColumnIndex].Name == "_TaskName")
                {
                    string id = (string)row.Cells["_TaskID"].Value;
                    if (id != null && _Tasks.ContainsKey(id))
                    {
                        EPTaskItem taskItem = _Tasks[id];
                        if (taskItem != null)
                        {
                            DataGridViewCell cell = _TaskView.Rows[e.RowIndex].Cells[e.ColumnIndex];
                            cell.ToolTipText = taskItem.Description;
                        }
                    }
                }
            }
        }

        private void _TaskView_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Handling this event stops DataGridView from showing its default error dialog; the
            // exception is only written to the console.
            Console.WriteLine(e.Exception.ToString());
        }
    }
}
