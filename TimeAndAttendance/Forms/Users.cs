/*
 * Enrolls one employee's finger from four scans. Scan Finger picks the employee and starts or
 * rearms capture. OnCaptured moves each result to addScan on the UI thread, where each good scan
 * is added as a pre-registration template. After the fourth scan they are combined into an ANSI
 * template, serialized to XML and saved. The saved user replaces the old entry in _users, and the
 * list is redrawn.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DPUruNet;
using Infrastructure.Common.Models;
using TimeAndAttendance.Classes;

namespace TimeAndAttendance.Forms
{
    /// <summary>
    /// Sets up an employee's fingerprint from four scans of the same finger.
    /// </summary>
    public class Users : Form
    {
        #region variables
        /// <summary>
        /// The employees; the one whose fingerprint is saved is replaced in this list.
        /// </summary>
        public List<GarletorUserModel> _users = new List<GarletorUserModel>();
        /// <summary>
        /// This is null when the reader failed to start on load.
        /// </summary>
        private FingerScan _fingerScan;
        /// <summary>
        /// StartCaptureAsync runs only until it first succeeds; later scans use CaptureFingerAsync.
        /// </summary>
        private bool _captureStarted;
        /// <summary>
        /// The employee being enrolled, set from the selected row's Tag.
        /// </summary>
        private GarletorUserModel _user;
        /// <summary>
        /// Scans gathered so far. They are cleared for a new employee, after each enrollment
        /// attempt and on error.
        /// </summary>
        private readonly List<Fmd> _fmds = new List<Fmd>();
        #endregion
        #region Users
        public Users()
        {
            InitializeComponent();
        }

        private void Users_Load(object sender, EventArgs e)
        {
            // The list is filled before the reader starts, so it still shows if the reader fails.
            setUsersList();
            try
            {
                _fingerScan = new FingerScan();
            }
            catch (Exception Ex)
            {
                MessageLabel.Text = "Could not start the fingerprint reader";
                Logger.WriteLog("Could not start the fingerprint reader for time and attendance", Ex);
            }
        }

        private void setUsersList()
        {
            UsersListView.Items.Clear();
            foreach (GarletorUserModel user in _users)
            {
                // The Tag holds the model itself, so a selection maps straight back to the entry
                // in _users.
                var item = new ListViewItem(user.UserName) { Tag = user };
                item.SubItems.Add(string.IsNullOrEmpty(user.FingerPrint) ? "" : "Yes");
                UsersListView.Items.Add(item);
            }
        }

        /// <summary>
        /// Called by the reader off the UI thread.
        /// </summary>
        private void OnCaptured(CaptureResult pCaptureResult)
        {
            if (!IsDisposed)
            {
                BeginInvoke(new Action(() => addScan(pCaptureResult)));
            }
        }

        private void addScan(CaptureResult pCaptureResult)
        {
            try
            {
                if (!_fingerScan.CheckCaptureResult(pCaptureResult))
                {
                    // The count is unchanged, so the same scan number is asked for again.
                    MessageLabel.Text = "Could not read the finger, scan " + (_fmds.Count + 1) + " of 4 again";
                    _fingerScan.CaptureFingerAsync();
                    return;
                }

                Fid.Fiv view = pCaptureResult.Data.Views[0];
                FingerPictureBox.Image = _fingerScan.CreateBitmap(view.RawImage, view.Width, view.Height);
                _fmds.Add(FeatureExtraction.CreateFmdFromFid(pCaptureResult.Data, Constants.Formats.Fmd.DP_PRE_REGISTRATION).Data);
                // For example, after the third scan Count is 3 and the prompt asks for scan 4 of
                // 4.
                if (_fmds.Count < 4)
                {
                    MessageLabel.Text = "Place " + _user.UserName + "'s finger again: scan " + (_fmds.Count + 1) + " of 4";
                    _fingerScan.CaptureFingerAsync();
                    return;
                }

                // The result is ANSI, the same format Capture extracts and compares against.
                var enrollment = Enrollment.CreateEnrollmentFmd(Constants.Formats.Fmd.ANSI, _fmds);
                // The scans are cleared before the result is checked, so any failure restarts at
                // scan 1. No capture is armed, and Scan Finger starts the next attempt.
                _fmds.Clear();
                if (enrollment.ResultCode != Constants.ResultCode.DP_SUCCESS)
                {
                    MessageLabel.Text = "The fingerprint could not be set up (" + enrollment.ResultCode + "), scan again";
                    return;
                }

                var saved = RequestsController.SaveOnlyUser(new GarletorUserModel()
                {
                    UserID = _user.UserID,
                    UserName = _user.UserName,
                    FingerPrint = Fmd.SerializeXml(enrollment.Data),
                    IsSupervisor = _user.IsSupervisor
                });
                // IndexOf finds _user by reference, because it came from a Tag pointing into
                // _users. The redraw then puts the saved object in the Tags.
                _users[_users.IndexOf(_user)] = saved;
                setUsersList();
                MessageLabel.Text = saved.UserName + "'s fingerprint is set up";
            }
            catch (Exception Ex)
            {
                // Partial scans are discarded, so the next attempt starts from scan 1.
                _fmds.Clear();
                MessageLabel.Text = "The fingerprint could not be saved, scan again";
                Logger.WriteLog("Could not set up the fingerprint for time and attendance", Ex);
            }
        }
        #endregion

        #region Buttons
        private void ScanButton_Click(object sender, EventArgs e)
        {
            if (UsersListView.SelectedItems.Count == 0)
            {
                MessageLabel.Text = "Pick an employee first";
                return;
            }

            _user = (GarletorUserModel)UsersListView.SelectedItems[0].Tag;
            _fmds.Clear();
            // The first click with a reader calls StartCaptureAsync and keeps its result in
            // _captureStarted. Later clicks call CaptureFingerAsync. A null reader or a false
            // start leaves _captureStarted false, so the start is tried again on the next click.
            bool started = _captureStarted ? _fingerScan.CaptureFingerAsync() : (_captureStarted = _fingerScan != null && _fingerScan.StartCaptureAsync(OnCaptured));
            MessageLabel.Text = started ? "Place " + _user.UserName + "'s finger on the reader: scan 1 of 4" : "No fingerprint reader found";
        }

        private void Users_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The same OnCaptured handler is passed, so the reader's callback is detached before
            // the form goes away.
            _fingerScan?.CancelCaptureAndCloseReader(OnCaptured);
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
        private System.Windows.Forms.Label TitleLabel;
        /// <summary>
        /// MultiSelect is false, so SelectedItems[0] is the only selected employee.
        /// </summary>
        private System.Windows.Forms.ListView UsersListView;
        private System.Windows.Forms.ColumnHeader UserColumn;
        private System.Windows.Forms.ColumnHeader FingerPrintColumn;
        private System.Windows.Forms.PictureBox FingerPictureBox;
        private System.Windows.Forms.Label MessageLabel;
        private System.Windows.Forms.Button ScanButton;

        private void InitializeComponent()
        {
            this.HeaderPanel = new System.Windows.Forms.Panel();
            this.TitleLabel = new System.Windows.Forms.Label();
            this.UsersListView = new System.Windows.Forms.ListView();
            this.UserColumn = new System.Windows.Forms.ColumnHeader();
            this.FingerPrintColumn = new System.Windows.Forms.ColumnHeader();
            this.FingerPictureBox = new System.Windows.Forms.PictureBox();
            this.MessageLabel = new System.Windows.Forms.Label();
            this.ScanButton = new System.Windows.Forms.Button();
            this.HeaderPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.FingerPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // HeaderPanel
            // 
            this.HeaderPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.HeaderPanel.Controls.Add(this.TitleLabel);
            this.HeaderPanel.Location = new System.Drawing.Point(0, 0);
            this.HeaderPanel.Name = "HeaderPanel";
            this.HeaderPanel.Size = new System.Drawing.Size(514, 48);
            this.HeaderPanel.TabIndex = 0;
            // 
            // TitleLabel
            // 
            this.TitleLabel.AutoSize = true;
            this.TitleLabel.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Bold);
            this.TitleLabel.ForeColor = System.Drawing.Color.White;
            this.TitleLabel.Location = new System.Drawing.Point(10, 10);
            this.TitleLabel.Name = "TitleLabel";
            this.TitleLabel.Text = "Setup Fingerprint";
            // 
            // UsersListView
            // 
            this.UsersListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.UserColumn,
            this.FingerPrintColumn});
            this.UsersListView.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.UsersListView.FullRowSelect = true;
            this.UsersListView.HideSelection = false;
            this.UsersListView.Location = new System.Drawing.Point(7, 58);
            this.UsersListView.MultiSelect = false;
            this.UsersListView.Name = "UsersListView";
            this.UsersListView.Size = new System.Drawing.Size(280, 280);
            this.UsersListView.TabIndex = 1;
            this.UsersListView.UseCompatibleStateImageBehavior = false;
            this.UsersListView.View = System.Windows.Forms.View.Details;
            // 
            // UserColumn
            // 
            this.UserColumn.Text = "Employee";
            this.UserColumn.Width = 180;
            // 
            // FingerPrintColumn
            // 
            this.FingerPrintColumn.Text = "Fingerprint";
            this.FingerPrintColumn.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.FingerPrintColumn.Width = 90;
            // 
            // FingerPictureBox
            // 
            this.FingerPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.FingerPictureBox.Location = new System.Drawing.Point(325, 58);
            this.FingerPictureBox.Name = "FingerPictureBox";
            this.FingerPictureBox.Size = new System.Drawing.Size(150, 180);
            this.FingerPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.FingerPictureBox.TabStop = false;
            // 
            // MessageLabel
            // 
            this.MessageLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.MessageLabel.Location = new System.Drawing.Point(295, 244);
            this.MessageLabel.Name = "MessageLabel";
            this.MessageLabel.Size = new System.Drawing.Size(211, 46);
            this.MessageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ScanButton
            // 
            this.ScanButton.BackColor = System.Drawing.Color.Tomato;
            this.ScanButton.FlatAppearance.BorderSize = 0;
            this.ScanButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.ScanButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.ScanButton.ForeColor = System.Drawing.Color.White;
            this.ScanButton.Location = new System.Drawing.Point(328, 296);
            this.ScanButton.Name = "ScanButton";
            this.ScanButton.Size = new System.Drawing.Size(145, 42);
            this.ScanButton.TabIndex = 2;
            this.ScanButton.Text = "Scan Finger";
            this.ScanButton.UseVisualStyleBackColor = false;
            this.ScanButton.Click += new System.EventHandler(this.ScanButton_Click);
            // 
            // Users
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(514, 350);
            this.Controls.Add(this.HeaderPanel);
            this.Controls.Add(this.UsersListView);
            this.Controls.Add(this.FingerPictureBox);
            this.Controls.Add(this.MessageLabel);
            this.Controls.Add(this.ScanButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Users";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Setup Fingerprint";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Users_FormClosing);
            this.Load += new System.EventHandler(this.Users_Load);
            this.HeaderPanel.ResumeLayout(false);
            this.HeaderPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.FingerPictureBox)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
