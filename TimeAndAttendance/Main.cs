/*
 * The main window of a time-and-attendance desktop app. On load it reads the stored settings and,
 * if they are incomplete, asks for them with the Settings dialog and saves them. It then checks
 * that the API can be reached and exits if it cannot. Otherwise it loads the user list and fills a
 * list view with today's clock records. The buttons open the Capture and Users dialogs with the
 * shared user list, and after each Capture dialog the list is reloaded. Dragging the header moves
 * the borderless form.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Drawing;
using System.Windows.Forms;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TimeAndAttendance.Classes;
using TimeAndAttendance.Forms;

namespace TimeAndAttendance
{
    public class Main : Form
    {
        #region variables
        /// <summary>
        /// Loaded once at startup and passed as the same instance to every Capture and Users
        /// dialog. If loading fails it keeps its previous value, which at startup is an empty list.
        /// </summary>
        public List<GarletorUserModel> _USERS = new List<GarletorUserModel>();
        #endregion
        #region Main
        public Main()
        {
            InitializeComponent();
        }

        private void Main_Load(object sender, EventArgs e)
        {
            var settings = SettingsController.ReadFromJsonFile();
            // The dialog appears when the venue ID is zero or negative, or the URL is null or
            // empty; its values are saved before startup goes on.
            if (settings.VenueID <= 0 || string.IsNullOrEmpty(settings.URL))
            {
                var aSettings = new Settings();
                aSettings.ShowDialog();
                SettingsController.WriteToJsonFile(new SettingsController()
                {
                    VenueID = aSettings._VENUEID,
                    URL = aSettings._URL
                });
                doStartUp();
            }
            else
            {
                doStartUp();
            }
        }
        private void doStartUp()
        {
            // When the API is not reachable, users and records are never loaded and the
            // application is asked to exit.
            if (!RequestsController.IsRunning())
            {
                MessageBox.Show("Cannot connect to Lordalia API\n Check VenueID and Lordalia API URL");
                Application.Exit();
            }
            else
            {
                setUsers();
                setTimeAndAttendanceData();
            }
        }


        /// <summary>
        /// Set all users
        /// </summary>
        private void setUsers()
        {
            try
            {
                _USERS = RequestsController.LoadAllUsers();
            }
            catch (Exception Ex)
            {
                MessageBox.Show("Could Not get users");
                Logger.WriteLog("Could Not set Users for time and attendance", Ex);
            }
        }

        private void setTimeAndAttendanceData()
        {
            DateTime today = DateTime.Today;
            // The range runs from today's midnight to one tick before the next midnight, for
            // example 00:00:00 to 23:59:59.9999999, so the whole day is covered inclusively.
            var todaysRecords = RequestsController.LoadTimeAndAttendanceAppData(today, today.AddDays(1).AddTicks(-1));
            // A null or empty result leaves the rows already shown in place, because Clear runs
            // only when there are records.
            if (todaysRecords != null && todaysRecords.Count > 0)
            {
                ScanHistoryListview.Items.Clear();
                try
                {
                    foreach (TimeAndAttendanceHistoryData record in todaysRecords)
                    {
                        // Records whose clock-out equals SqlDateTime.MaxValue are skipped; only
                        // records with any other clock-out value get a row.
                        if (record.DateClockOut != SqlDateTime.MaxValue)
                        {
                            // The ID fills the first column, TimeID, which has width 0 and
                            // DisplayIndex 3, so it is kept with the row but not visible.
                            var item = new ListViewItem(record.TimeAndAttendanceID.ToString());
                            item.SubItems.Add(record.UserName);
                            var clockInDateCell = new ListViewItem.ListViewSubItem(item, "");
                            // The date cell stays blank when clock-in equals SqlDateTime.MinValue,
                            // but the time cell below is formatted in every case.
                            if (record.DateClockIn != SqlDateTime.MinValue)
                            {
                                clockInDateCell.Text = record.DateClockIn.ToString("dd MMMM yyyy");
                            }

                            item.SubItems.Add(clockInDateCell);
                            var clockInTimeCell = new ListViewItem.ListViewSubItem(item, "");
                            clockInTimeCell.Text = record.DateClockIn.ToString("HH:mm:ss");
                            item.SubItems.Add(clockInTimeCell);
                            ScanHistoryListview.Items.Add(item);
                        }
                    }
                }
                catch (Exception Ex)
                {
                    // An exception partway through leaves the rows added before it in the list.
                    Logger.WriteLog("Could Not load Time And Attendance Data", Ex);
                }
            }
        }
        #endregion

        #region Buttons
        /// <summary>
        /// Capture gets false here and true in the supervisor handler. The dialog is modal, so the
        /// list refresh runs only after it closes.
        /// </summary>
        private void ClockInOutBtn_Click(object sender, EventArgs e)
        {
            Capture c = new Capture(false, _USERS);
            c.ShowDialog();
            ClockInOutBtn.Enabled = true;
            c.Dispose();
            setTimeAndAttendanceData();
        }
        private void SetupEmployeeButton_Click(object sender, EventArgs e)
        {
            Users u = new Users();
            u._users = _USERS;
            u.ShowDialog();
            u.Dispose();
        }

        private void SupervisorButton_Click(object sender, EventArgs e)
        {
            Capture c = new Capture(true, _USERS);
            c.ShowDialog();
            ClockInOutBtn.Enabled = true;
            c.Dispose();
            setTimeAndAttendanceData();
        }

        /// <summary>
        /// This handler writes no values to the settings file; only Main_Load calls
        /// WriteToJsonFile.
        /// </summary>
        private void SettingsPictureBox_Click(object sender, EventArgs e)
        {
            Settings s = new Settings();
            s.ShowDialog();
            s.Dispose();
        }

        private void ExitButton_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }
        #endregion

        #region move form
        private bool _isDragging;
        private Point _lastCursor;
        private Point _lastForm;

        /// <summary>
        /// Both positions are taken in screen coordinates, so moving the form does not shift the
        /// reference point. For example, a press at cursor (100,100) with the form at (200,200),
        /// followed by a move to (130,90), places the form at (230,190).
        /// </summary>
        private void HeaderPanel_MouseDown(object sender, MouseEventArgs e)
        {
            _isDragging = true;
            _lastCursor = Cursor.Position;
            _lastForm = Location;
        }

        private void HeaderPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isDragging)
            {
                int dx = Cursor.Position.X - _lastCursor.X;
                int dy = Cursor.Position.Y - _lastCursor.Y;
                Location = new Point(_lastForm.X + dx, _lastForm.Y + dy);
            }
        }

        private void HeaderPanel_MouseUp(object sender, MouseEventArgs e)
        {
            _isDragging = false;
        }
        #endregion

        #region design
        private System.ComponentModel.IContainer components = null;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private System.Windows.Forms.Panel HeaderPanel;
        private System.Windows.Forms.PictureBox LogoPicture;
        private System.Windows.Forms.Label VenueNameLabel;
        private System.Windows.Forms.Button ExitButton;
        private System.Windows.Forms.Button SetupEmployeeButton;
        private System.Windows.Forms.Button SupervisorButton;
        private System.Windows.Forms.ListView ScanHistoryListview;
        private System.Windows.Forms.ColumnHeader UserColumn;
        private System.Windows.Forms.ColumnHeader ClockInDateColumn;
        private System.Windows.Forms.ColumnHeader ClockInTimeColumn;
        private System.Windows.Forms.PictureBox SettingsPictureBox;
        private System.Windows.Forms.ColumnHeader TimeID;
        private System.Windows.Forms.Button ClockInOutBtn;

        /// <summary>
        /// Wires the header mouse events used for dragging, since FormBorderStyle.None removes the
        /// title bar, and hooks Main_Load to the Load event.
        /// </summary>
        private void InitializeComponent()
        {
            this.HeaderPanel = new System.Windows.Forms.Panel();
            this.SettingsPictureBox = new System.Windows.Forms.PictureBox();
            this.LogoPicture = new System.Windows.Forms.PictureBox();
            this.VenueNameLabel = new System.Windows.Forms.Label();
            this.ExitButton = new System.Windows.Forms.Button();
            this.SetupEmployeeButton = new System.Windows.Forms.Button();
            this.SupervisorButton = new System.Windows.Forms.Button();
            this.ScanHistoryListview = new System.Windows.Forms.ListView();
            this.TimeID = new System.Windows.Forms.ColumnHeader();
            this.UserColumn = new System.Windows.Forms.ColumnHeader();
            this.ClockInDateColumn = new System.Windows.Forms.ColumnHeader();
            this.ClockInTimeColumn = new System.Windows.Forms.ColumnHeader();
            this.ClockInOutBtn = new System.Windows.Forms.Button();
            this.HeaderPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SettingsPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.LogoPicture)).BeginInit();
            this.SuspendLayout();
            // 
            // HeaderPanel
            // 
            this.HeaderPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.HeaderPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.HeaderPanel.Controls.Add(this.SettingsPictureBox);
            this.HeaderPanel.Controls.Add(this.LogoPicture);
            this.HeaderPanel.Controls.Add(this.VenueNameLabel);
            this.HeaderPanel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.HeaderPanel.Location = new System.Drawing.Point(0, 0);
            this.HeaderPanel.Name = "HeaderPanel";
            this.HeaderPanel.Size = new System.Drawing.Size(514, 64);
            this.HeaderPanel.TabIndex = 2;
            this.HeaderPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.HeaderPanel_MouseDown);
            this.HeaderPanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.HeaderPanel_MouseMove);
            this.HeaderPanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.HeaderPanel_MouseUp);
            // 
            // SettingsPictureBox
            // 
            this.SettingsPictureBox.Image = global::TimeAndAttendance.Properties.Resources.settings_17_128;
            this.SettingsPictureBox.Location = new System.Drawing.Point(473, 18);
            this.SettingsPictureBox.Name = "SettingsPictureBox";
            this.SettingsPictureBox.Size = new System.Drawing.Size(28, 28);
            this.SettingsPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.SettingsPictureBox.TabIndex = 4;
            this.SettingsPictureBox.TabStop = false;
            this.SettingsPictureBox.Click += new System.EventHandler(this.SettingsPictureBox_Click);
            // 
            // LogoPicture
            // 
            this.LogoPicture.BackColor = System.Drawing.Color.Transparent;
            this.LogoPicture.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.LogoPicture.Image = global::TimeAndAttendance.Properties.Resources.logo_blue_master_2;
            this.LogoPicture.Location = new System.Drawing.Point(7, 5);
            this.LogoPicture.Name = "LogoPicture";
            this.LogoPicture.Size = new System.Drawing.Size(53, 54);
            this.LogoPicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.LogoPicture.TabIndex = 2;
            this.LogoPicture.TabStop = false;
            // 
            // VenueNameLabel
            // 
            this.VenueNameLabel.AutoSize = true;
            this.VenueNameLabel.Font = new System.Drawing.Font("Segoe UI", 16F, System.Drawing.FontStyle.Bold);
            this.VenueNameLabel.ForeColor = System.Drawing.Color.White;
            this.VenueNameLabel.Location = new System.Drawing.Point(60, 18);
            this.VenueNameLabel.Name = "VenueNameLabel";
            this.VenueNameLabel.Size = new System.Drawing.Size(215, 30);
            this.VenueNameLabel.TabIndex = 3;
            this.VenueNameLabel.Text = "Time & Attendance";
            this.VenueNameLabel.UseMnemonic = false;
            // 
            // ExitButton
            // 
            this.ExitButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.ExitButton.BackColor = System.Drawing.Color.Crimson;
            this.ExitButton.FlatAppearance.BorderSize = 0;
            this.ExitButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.ExitButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.ExitButton.ForeColor = System.Drawing.Color.White;
            this.ExitButton.Location = new System.Drawing.Point(357, 358);
            this.ExitButton.Name = "ExitButton";
            this.ExitButton.Size = new System.Drawing.Size(149, 42);
            this.ExitButton.TabIndex = 6;
            this.ExitButton.Text = "Exit";
            this.ExitButton.UseVisualStyleBackColor = false;
            this.ExitButton.Click += new System.EventHandler(this.ExitButton_Click);
            // 
            // SetupEmployeeButton
            // 
            this.SetupEmployeeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.SetupEmployeeButton.BackColor = System.Drawing.Color.Tomato;
            this.SetupEmployeeButton.FlatAppearance.BorderSize = 0;
            this.SetupEmployeeButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.SetupEmployeeButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.SetupEmployeeButton.ForeColor = System.Drawing.Color.White;
            this.SetupEmployeeButton.Location = new System.Drawing.Point(361, 166);
            this.SetupEmployeeButton.Name = "SetupEmployeeButton";
            this.SetupEmployeeButton.Size = new System.Drawing.Size(145, 42);
            this.SetupEmployeeButton.TabIndex = 10;
            this.SetupEmployeeButton.Text = "Setup Fingerprint";
            this.SetupEmployeeButton.UseVisualStyleBackColor = false;
            this.SetupEmployeeButton.Click += new System.EventHandler(this.SetupEmployeeButton_Click);
            // 
            // SupervisorButton
            // 
            this.SupervisorButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.SupervisorButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.SupervisorButton.FlatAppearance.BorderSize = 0;
            this.SupervisorButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.SupervisorButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.SupervisorButton.ForeColor = System.Drawing.Color.White;
            this.SupervisorButton.Location = new System.Drawing.Point(361, 118);
            this.SupervisorButton.Name = "SupervisorButton";
            this.SupervisorButton.Size = new System.Drawing.Size(145, 42);
            this.SupervisorButton.TabIndex = 11;
            this.SupervisorButton.Text = "Supervisor Override";
            this.SupervisorButton.UseVisualStyleBackColor = false;
            this.SupervisorButton.Click += new System.EventHandler(this.SupervisorButton_Click);
            // 
            // ScanHistoryListview
            // 
            this.ScanHistoryListview.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.TimeID,
            this.UserColumn,
            this.ClockInDateColumn,
            this.ClockInTimeColumn});
            this.ScanHistoryListview.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ScanHistoryListview.HideSelection = false;
            this.ScanHistoryListview.Location = new System.Drawing.Point(7, 70);
            this.ScanHistoryListview.Name = "ScanHistoryListview";
            this.ScanHistoryListview.Size = new System.Drawing.Size(344, 330);
            this.ScanHistoryListview.TabIndex = 12;
            this.ScanHistoryListview.UseCompatibleStateImageBehavior = false;
            this.ScanHistoryListview.View = System.Windows.Forms.View.Details;
            // 
            // TimeID
            // 
            this.TimeID.DisplayIndex = 3;
            this.TimeID.Width = 0;
            // 
            // UserColumn
            // 
            this.UserColumn.DisplayIndex = 0;
            this.UserColumn.Text = "Employee";
            this.UserColumn.Width = 140;
            // 
            // ClockInDateColumn
            // 
            this.ClockInDateColumn.DisplayIndex = 1;
            this.ClockInDateColumn.Text = "Clock In Date";
            this.ClockInDateColumn.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.ClockInDateColumn.Width = 100;
            // 
            // ClockInTimeColumn
            // 
            this.ClockInTimeColumn.DisplayIndex = 2;
            this.ClockInTimeColumn.Text = "Clock In Time";
            this.ClockInTimeColumn.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.ClockInTimeColumn.Width = 100;
            // 
            // ClockInOutBtn
            // 
            this.ClockInOutBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.ClockInOutBtn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.ClockInOutBtn.FlatAppearance.BorderSize = 0;
            this.ClockInOutBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.ClockInOutBtn.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.ClockInOutBtn.ForeColor = System.Drawing.Color.White;
            this.ClockInOutBtn.Location = new System.Drawing.Point(361, 70);
            this.ClockInOutBtn.Name = "ClockInOutBtn";
            this.ClockInOutBtn.Size = new System.Drawing.Size(145, 42);
            this.ClockInOutBtn.TabIndex = 14;
            this.ClockInOutBtn.Text = "Clock In / Out";
            this.ClockInOutBtn.UseVisualStyleBackColor = false;
            this.ClockInOutBtn.Click += new System.EventHandler(this.ClockInOutBtn_Click);
            // 
            // Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(513, 409);
            this.Controls.Add(this.ClockInOutBtn);
            this.Controls.Add(this.ScanHistoryListview);
            this.Controls.Add(this.SupervisorButton);
            this.Controls.Add(this.SetupEmployeeButton);
            this.Controls.Add(this.ExitButton);
            this.Controls.Add(this.HeaderPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "Main";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Time and Attendance";
            this.Load += new System.EventHandler(this.Main_Load);
            this.HeaderPanel.ResumeLayout(false);
            this.HeaderPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SettingsPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.LogoPicture)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Draws a dark blue border around the client area so the borderless form has a visible
        /// edge.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, System.Drawing.Color.DarkBlue, ButtonBorderStyle.Solid);
        }
        #endregion
    }
}
