using System;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

using BriveVo.VSPlugin;
using NUnit.Framework;

namespace BriveVo.Tests
{
    // the tool window, hosted in a form as the add-in hosts it, against the ExtremePlanner stand-in
    [TestFixture]
    public class TasksControlTests
    {
        /// <summary>
        /// Shared by every test of the fixture along with _ServiceUrl, so a task saved by one test
        /// stays changed for the tests that run after it.
        /// </summary>
        private Process _Service;
        private string _ServiceUrl;
        /// <summary>
        /// Null until the first Open, hence the check in Close.
        /// </summary>
        private Form _Form;
        /// <summary>
        /// Made anew for each test, so Messages starts empty and ServiceUrl, Username and Password
        /// start null.
        /// </summary>
        private Dialogs _Dialogs;

        [OneTimeSetUp]
        public void StartService()
        {
            // FreePort only finds a port that was free a moment ago; the service is then told to
            // listen on it.
            int port = TestHost.FreePort();
            _Service = TestHost.StartService(port);
            // The trailing slash is needed because the api paths are appended directly, as in
            // TaskFromService.
            _ServiceUrl = String.Format("http://127.0.0.1:{0}/", port);

            // as under the debugger, a worker thread that touches a window throws
            Control.CheckForIllegalCrossThreadCalls = true;
        }

        [OneTimeTearDown]
        public void StopService()
        {
            _Service.Kill();
        }

        [SetUp]
        public void AnswerDialogs()
        {
            _Dialogs = new Dialogs();
        }

        [TearDown]
        public void Close()
        {
            // let a request still on its way reach the window before it closes
            DateTime end = DateTime.Now.AddSeconds(0.5);
            // Pump runs until its condition holds, so this is a fixed half-second of message
            // handling rather than a wait for any event.
            TestHost.Pump(delegate { return DateTime.Now > end; });

            // Disposing the timer stops it, so no dialog is answered after this.
            _Dialogs.Dispose();
            if (_Form != null)
            {
                _Form.Dispose();
            }
        }

        // opens the tool window for bob with these settings, and waits for its projects
        private TasksControl Open(string lastProject, string taskDisplay)
        {
            // All five settings are written on every Open, so values left by an earlier test, such
            // as the wrong password set in the save test, never carry over.
            RegistryConfig.SetValue("ServiceUrl", _ServiceUrl);
            RegistryConfig.SetValue("Username", "bob");
            // The registry holds the password as Crypto output, the same form that the Configure
            // test expects the control to store.
            RegistryConfig.SetValue("Password", SolvoTro.XPL.Crypto.Encrypt("bob1"));
            RegistryConfig.SetValue("LastProject", lastProject);
            RegistryConfig.SetValue("TaskDisplay", taskDisplay);

            TasksControl control = new TasksControl();
            control.Dock = DockStyle.Fill;
            _Form = new Form();
            _Form.Controls.Add(control);
            _Form.Show();

            ComboBox projects = TestHost.Find<ComboBox>(control, "_ProjectList");
            // A filled project list shows that the project request has answered; if it never
            // fills, Pump fails the test after 30 seconds.
            TestHost.Pump(delegate { return projects.Items.Count > 0; });
            return control;
        }

        private DataGridView Tasks(TasksControl control)
        {
            DataGridView grid = TestHost.Find<DataGridView>(control, "_TaskView");
            // Waits for at least one row, so this helper would time out where an empty task list
            // is expected.
            TestHost.Pump(delegate { return grid.Rows.Count > 0; });
            return grid;
        }

        private XmlNode TaskFromService(string id)
        {
            XmlDocument tasks = new XmlDocument();
            tasks.LoadXml(new WebClient().DownloadString(_ServiceUrl + "api/get_tasks.jsp?projectId=1&user=bob&pwd=bob1"));
            // Selects the task whose id child equals the given id; the result is null when there
            // is none, so the indexers callers use on it would throw.
            return tasks.SelectSingleNode(String.Format("/tasks/task[id='{0}']", id));
        }

        [Test]
        public void ProjectsFillAndTheLastChosenIsChosenAgain()
        {
            // Open has already waited for the projects, so the selection can be checked at once;
            // Website is the second of the two projects.
            ComboBox projects = TestHost.Find<ComboBox>(Open("Website", "All Tasks"), "_ProjectList");

            CollectionAssert.AreEqual(new string[] { "EPlugin", "Website" }, projects.Items);
            Assert.AreEqual("Website", projects.SelectedItem);
        }

        /// <summary>
        /// Expected ids for each display setting: every task of EPlugin, only those of bob (the
        /// user Open logs in as), or only alice's.
        /// </summary>
        [TestCase("All Tasks", "101 102 103")]
        [TestCase("My Tasks Only", "102")]
        [TestCase("alice", "101")]
        public void TasksOfTheChosenProjectFollowTheTaskDisplay(string taskDisplay, string ids)
        {
            TasksControl control = Open("EPlugin", taskDisplay);
            DataGridView grid = Tasks(control);

            string shown = "";
            foreach (DataGridViewRow row in grid.Rows)
            {
                // Ids are joined with single spaces so that, after Trim, the string compares
                // directly with the case's ids.
                shown += " " + row.Cells["_TaskID"].Value;
            }
            Assert.AreEqual(ids, shown.Trim());

            // Refresh Tasks fills the grid that already shows them again
            ProgressBar progress = TestHost.Find<ProgressBar>(control, "_StatusProgress");
            // A hidden progress bar means the first load has finished, so the click starts a fresh
            // refresh rather than overlapping it; the second wait is for that refresh.
            TestHost.Pump(delegate { return !progress.Visible; });
            TestHost.Find<Button>(control, "_btnRefreshTasks").PerformClick();
            TestHost.Pump(delegate { return !progress.Visible; });
            // No message box means the refresh reported no error.
            CollectionAssert.IsEmpty(_Dialogs.Messages);
            // Refilling must replace the rows, not append to them: for All Tasks the count stays
            // 3, not 6.
            Assert.AreEqual(ids.Split(' ').Length, grid.Rows.Count);
            // The status choices must be these three, in this order.
            CollectionAssert.AreEqual(new string[] { "Active", "Completed", "Proposed" }, TestHost.Find<ComboBox>(control, "_TaskEditStatus").Items);
        }

        [Test]
        public void ChoosingATaskShowsItsDetails()
        {
            TasksControl control = Open("EPlugin", "All Tasks");
            DataGridView grid = Tasks(control);
            // Selects the second row, which in the All Tasks order 101 102 103 is task 102.
            grid.CurrentCell = grid.Rows[1].Cells["_TaskName"];

            Assert.AreEqual("Task Update: [102] Tool window", TestHost.Find<GroupBox>(control, "_TaskEditGroup").Text);
            Assert.AreEqual("4.0", TestHost.Find<TextBox>(control, "_TaskEditEstimate").Text);
            Assert.AreEqual("1.0", TestHost.Find<TextBox>(control, "_TaskEditCompleted").Text);
            Assert.AreEqual("Active", TestHost.Find<ComboBox>(control, "_TaskEditStatus").SelectedItem);

            // the name's tooltip and double-click give the description
            object formatted = grid.CurrentCell.FormattedValue;
            Assert.AreEqual("Show the projects and tasks in a tool window.", grid.CurrentCell.ToolTipText);
            // Calls the protected OnCellMouseDoubleClick through reflection to imitate a
            // double-click on column 1, row 1 without real mouse input; the arguments carry the
            // left button and a click count of 2.
            typeof(DataGridView).GetMethod("OnCellMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid,
                new object[] { new DataGridViewCellMouseEventArgs(1, 1, 0, 0, new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0)) });
            // The message box is read and closed by the Dialogs timer, so its text arrives only
            // while messages are pumped.
            TestHost.Pump(delegate { return _Dialogs.Messages.Count > 0; });
            // The description, a blank line, then the assignee.
            Assert.AreEqual("Show the projects and tasks in a tool window.\n\nAssigned To: bob", _Dialogs.Messages[0]);
        }

        [Test]
        public void SaveChangesPostsTheTaskButRefusesANonNumericEstimate()
        {
            TasksControl control = Open("EPlugin", "All Tasks");
            DataGridView grid = Tasks(control);
            // Row 2 is task 103, whose estimate on the service is 1.0 before any save.
            grid.CurrentCell = grid.Rows[2].Cells["_TaskName"];
            TextBox estimate = TestHost.Find<TextBox>(control, "_TaskEditEstimate");
            Button save = TestHost.Find<Button>(control, "_TaskSaveBtn");

            estimate.Text = "some";
            save.PerformClick();
            TestHost.Pump(delegate { return _Dialogs.Messages.Count > 0; });
            Assert.AreEqual("Invalid entry for the task estimate field. This must be numeric.", _Dialogs.Messages[0]);
            // The service still holds 1.0, so the refused estimate was never posted.
            Assert.AreEqual("1.0", TaskFromService("103")["estimate"].InnerText);

            estimate.Text = "3.5";
            TestHost.Find<ComboBox>(control, "_TaskEditStatus").SelectedItem = "Active";
            // No Pump follows this click: the grid and the service are checked at once, so the
            // save must be complete before PerformClick returns.
            save.PerformClick();
            Assert.AreEqual("3.5", grid.Rows[2].Cells["_TaskEstimate"].Value);
            Assert.AreEqual("Active", grid.Rows[2].Cells["_TaskStatus"].Value);
            XmlNode saved = TaskFromService("103");
            Assert.AreEqual("3.5", saved["estimate"].InnerText);
            Assert.AreEqual("Active", saved["status"].InnerText);

            // a post that the service refuses is reported
            RegistryConfig.SetValue("Password", SolvoTro.XPL.Crypto.Encrypt("wrong"));
            // Only the stored password changed since Open, so this failure relies on the control
            // reading its credentials again when it saves.
            save.PerformClick();
            TestHost.Pump(delegate { return _Dialogs.Messages.Count > 1; });
            // Index 1, because Messages still holds the invalid-estimate text at index 0.
            Assert.AreEqual("Failed to update that task. Please check the output window for details.", _Dialogs.Messages[1]);
        }

        [Test]
        public void ConfigureChecksANewUserAndKeepsThePasswordEncrypted()
        {
            TasksControl control = Open("EPlugin", "All Tasks");
            ComboBox projects = TestHost.Find<ComboBox>(control, "_ProjectList");
            Button configure = TestHost.Find<Button>(control, "_ConfigureBtn");

            _Dialogs.Username = "carol";
            _Dialogs.Password = "wrong";
            // The Configure dialog is modal, so its own message loop lets the Dialogs timer answer
            // it inside PerformClick; Pump is needed only for the message box that follows.
            configure.PerformClick();
            TestHost.Pump(delegate { return _Dialogs.Messages.Count > 0; });
            Assert.AreEqual("The login credentials you provided are not valid.", _Dialogs.Messages[0]);
            // The list that Open filled must be emptied by the failed login.
            Assert.AreEqual(0, projects.Items.Count);

            // a password that a query string would split goes through whole
            _Dialogs.Username = "alice";
            // Unescaped in a query string, '+' would become a space, '&' would end the pwd
            // parameter and '#' would start a fragment.
            _Dialogs.Password = "alice+1&#";
            configure.PerformClick();
            // Two projects again show that alice's login worked.
            TestHost.Pump(delegate { return projects.Items.Count == 2; });
            string stored = RegistryConfig.GetValue("Password");
            // The stored value must differ from the plain text yet decrypt back to it.
            Assert.AreNotEqual("alice+1&#", stored);
            Assert.AreEqual("alice+1&#", SolvoTro.XPL.Crypto.Decrypt(stored));

            // the dialog's placeholder password leaves the stored one alone
            _Dialogs.Password = null;
            configure.PerformClick();
            // Checked without Pump, since the modal dialog was answered and closed inside
            // PerformClick.
            Assert.AreEqual(stored, RegistryConfig.GetValue("Password"));

            // a cleared service URL fails as a login does
            _Dialogs.ServiceUrl = "";
            // The user name is still alice, so only the empty URL can make this attempt fail.
            configure.PerformClick();
            TestHost.Pump(delegate { return _Dialogs.Messages.Count > 1; });
            Assert.AreEqual("The login credentials you provided are not valid.", _Dialogs.Messages[1]);
        }
    }
}
