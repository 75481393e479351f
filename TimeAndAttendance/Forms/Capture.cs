/*
 * Identifies a finger against the employees' enrolled templates and clocks the match in or out. On
 * load a FingerScan starts asynchronous capture with OnCaptured, which the reader calls off the UI
 * thread, so each result is passed to checkFinger on the UI thread. In supervisor mode a matched
 * supervisor unlocks the employee list, and Confirm clocks the chosen employee instead. Any
 * outcome that neither succeeds nor waits for the supervisor arms the next capture. A success
 * starts CloseTimer, which closes the dialog, and closing cancels capture.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Windows.Forms;
using DPUruNet;
using Infrastructure.Common.Models;
using TimeAndAttendance.Classes;

namespace TimeAndAttendance.Forms
{
    /// <summary>
    /// Clocks an employee in or out by fingerprint. In supervisor mode the finger must be a
    /// supervisor's, who then picks the employee to clock in or out.
    /// </summary>
    public class Capture : Form
    {
        #region variables
        private readonly bool _supervisorMode;
        /// <summary>
        /// This same list is the combo box's data source, so the supervisor's pick is one of these
        /// objects.
        /// </summary>
        private readonly List<GarletorUserModel> _users;
        private FingerScan _fingerScan;
        #endregion
        #region Capture
        public Capture(bool pSupervisorMode, List<GarletorUserModel> pUsers)
        {
            InitializeComponent();
            _supervisorMode = pSupervisorMode;
            _users = pUsers;
            EmployeeComboBox.DataSource = _users;
            EmployeeComboBox.DisplayMember = "UserName";
            if (_supervisorMode)
            {
                // The chained assignment sets both the header label and the window caption.
                TitleLabel.Text = Text = "Supervisor Override";
            }
        }

        private void Capture_Load(object sender, EventArgs e)
        {
            try
            {
                _fingerScan = new FingerScan();
                // A false return from StartCaptureAsync gives the no-reader message; otherwise the
                // prompt depends on the mode.
                MessageLabel.Text = !_fingerScan.StartCaptureAsync(OnCaptured) ? "No fingerprint reader found"
                    : _supervisorMode ? "Supervisor: place your finger on the reader" : "Place your finger on the reader";
            }
            catch (Exception Ex)
            {
                MessageLabel.Text = "Could not start the fingerprint reader";
                Logger.WriteLog("Could not start the fingerprint reader for time and attendance", Ex);
            }
        }

        /// <summary>
        /// Called by the reader off the UI thread.
        /// </summary>
        private void OnCaptured(CaptureResult pCaptureResult)
        {
            // Calling BeginInvoke on a disposed form throws, so a callback that arrives after the
            // dialog is gone is dropped.
            if (!IsDisposed)
            {
                // checkFinger updates controls, so it must run on the UI thread.
                BeginInvoke(new Action(() => checkFinger(pCaptureResult)));
            }
        }

        private void checkFinger(CaptureResult pCaptureResult)
        {
            try
            {
                // On a failed read the method shows the message and then drops through to the
                // capture at the end, so the user simply tries again.
                if (!_fingerScan.CheckCaptureResult(pCaptureResult))
                {
                    MessageLabel.Text = "Could not read the finger, try again";
                }
                else
                {
                    // Only the first view is drawn as the preview.
                    Fid.Fiv view = pCaptureResult.Data.Views[0];
                    FingerPictureBox.Image = _fingerScan.CreateBitmap(view.RawImage, view.Width, view.Height);
                    // Extraction uses ANSI because Users stores enrolled templates in ANSI.
                    GarletorUserModel user = findUser(FeatureExtraction.CreateFmdFromFid(pCaptureResult.Data, Constants.Formats.Fmd.ANSI).Data);

                    if (user == null)
                    {
                        MessageLabel.Text = "Finger not recognised, try again";
                    }
                    else if (!_supervisorMode)
                    {
                        // A success returns without a new capture, because CloseTimer is about to
                        // close the dialog. A failure drops through and scans again.
                        if (clockInOut(user))
                        {
                            return;
                        }
                    }
                    else if (!user.IsSupervisor)
                    {
                        MessageLabel.Text = user.UserName + " is not a supervisor";
                    }
                    else
                    {
                        MessageLabel.Text = user.UserName + ": pick the employee and confirm";
                        EmployeeComboBox.Visible = true;
                        ConfirmButton.Visible = true;
                        // The reader is left idle while the supervisor picks an employee;
                        // ConfirmButton does the clocking.
                        return;
                    }
                }
            }
            catch (Exception Ex)
            {
                MessageLabel.Text = "Could not check the finger, try again";
                Logger.WriteLog("Could not check the finger for time and attendance", Ex);
            }
            // Reached after every unmatched, rejected or failed scan, including exceptions, so the
            // reader always waits for another finger.
            _fingerScan.CaptureFingerAsync();
        }

        /// <summary>
        /// The employee whose enrolled fingerprint matches, or null.
        /// </summary>
        private GarletorUserModel findUser(Fmd pFmd)
        {
            // Users are checked in list order and the first match wins. A stored template that
            // fails to deserialize throws into checkFinger's catch.
            foreach (GarletorUserModel user in _users)
            {
                // Users without a template are skipped. A match needs a score strictly below
                // PROBABILITY_ONE / 100000, so a lower score counts as closer here.
                if (!string.IsNullOrEmpty(user.FingerPrint) &&
                    Comparison.Compare(pFmd, 0, Fmd.DeserializeXml(user.FingerPrint), 0).Score < Constants.PROBABILITY_ONE / 100000)
                {
                    return user;
                }
            }
            return null;
        }

        /// <summary>
        /// Clocks out an employee with an open record, unless they have open tables; otherwise clocks
        /// them in. On success the dialog closes shortly after.
        /// </summary>
        private bool clockInOut(GarletorUserModel pUser)
        {
            try
            {
                // A null record, meaning the employee has no history, leads to a clock-in.
                var record = RequestsController.GetClockInOutPerUser(pUser.UserID);
                if (record != null && record.DateClockOut == SqlDateTime.MinValue.Value)
                {
                    // Open tables block the clock-out. The false return makes checkFinger scan
                    // again and leaves Confirm enabled.
                    if (RequestsController.UserOpenTableExists(pUser.UserID))
                    {
                        MessageLabel.Text = pUser.UserName + " has open tables and cannot clock out";
                        return false;
                    }
                    // The clock-out time comes from the server rather than from this PC's clock.
                    record.DateClockOut = RequestsController.GetServerDateTime();
                    RequestsController.SaveUserTimeAndAttendance(new List<TimeAndAttendanceModel>() { record }, true);
                    MessageLabel.Text = pUser.UserName + " clocked out at " + record.DateClockOut.ToString("HH:mm:ss");
                }
                else
                {
                    // A new record starts with the MinValue clock-out, which marks it open for the
                    // next scan.
                    record = new TimeAndAttendanceModel()
                    {
                        UserID = pUser.UserID,
                        DateClockIn = RequestsController.GetServerDateTime(),
                        DateClockOut = SqlDateTime.MinValue.Value
                    };
                    RequestsController.SaveUserTimeAndAttendance(new List<TimeAndAttendanceModel>() { record }, false);
                    MessageLabel.Text = pUser.UserName + " clocked in at " + record.DateClockIn.ToString("HH:mm:ss");
                }
                // CloseTimer fires after 1500 ms, which leaves the result on screen for that long.
                CloseTimer.Start();
                return true;
            }
            catch (Exception Ex)
            {
                MessageLabel.Text = "Could not clock " + pUser.UserName + " in or out";
                Logger.WriteLog("Could not clock in or out for time and attendance", Ex);
                // The caller treats false as "try again" and rearms or keeps Confirm enabled.
                return false;
            }
        }
        #endregion

        #region Buttons
        private void ConfirmButton_Click(object sender, EventArgs e)
        {
            // The pattern match skips the click when nothing is selected.
            if (EmployeeComboBox.SelectedItem is GarletorUserModel user && clockInOut(user))
            {
                // Disabling Confirm stops a second clock-in or clock-out during the 1500 ms before
                // the dialog closes; a failure leaves it enabled.
                ConfirmButton.Enabled = false;
            }
        }

        private void CloseTimer_Tick(object sender, EventArgs e)
        {
            // Stopping the timer first makes the tick close the dialog only once.
            CloseTimer.Stop();
            Close();
        }

        private void Capture_FormClosing(object sender, FormClosingEventArgs e)
        {
            // _fingerScan is null when its constructor threw during load. The same OnCaptured
            // handler is passed so it can be detached.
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
        private System.Windows.Forms.PictureBox FingerPictureBox;
        private System.Windows.Forms.Label MessageLabel;
        private System.Windows.Forms.ComboBox EmployeeComboBox;
        private System.Windows.Forms.Button ConfirmButton;
        /// <summary>
        /// The timer is created with components, so Dispose releases it with the form.
        /// </summary>
        private System.Windows.Forms.Timer CloseTimer;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.HeaderPanel = new System.Windows.Forms.Panel();
            this.TitleLabel = new System.Windows.Forms.Label();
            this.FingerPictureBox = new System.Windows.Forms.PictureBox();
            this.MessageLabel = new System.Windows.Forms.Label();
            this.EmployeeComboBox = new System.Windows.Forms.ComboBox();
            this.ConfirmButton = new System.Windows.Forms.Button();
            this.CloseTimer = new System.Windows.Forms.Timer(this.components);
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
            this.HeaderPanel.Size = new System.Drawing.Size(360, 48);
            this.HeaderPanel.TabIndex = 0;
            // 
            // TitleLabel
            // 
            this.TitleLabel.AutoSize = true;
            this.TitleLabel.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Bold);
            this.TitleLabel.ForeColor = System.Drawing.Color.White;
            this.TitleLabel.Location = new System.Drawing.Point(10, 10);
            this.TitleLabel.Name = "TitleLabel";
            this.TitleLabel.Text = "Clock In / Out";
            // 
            // FingerPictureBox
            // 
            this.FingerPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.FingerPictureBox.Location = new System.Drawing.Point(105, 58);
            this.FingerPictureBox.Name = "FingerPictureBox";
            this.FingerPictureBox.Size = new System.Drawing.Size(150, 180);
            this.FingerPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.FingerPictureBox.TabStop = false;
            // 
            // MessageLabel
            // 
            this.MessageLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.MessageLabel.Location = new System.Drawing.Point(12, 246);
            this.MessageLabel.Name = "MessageLabel";
            this.MessageLabel.Size = new System.Drawing.Size(336, 36);
            this.MessageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // EmployeeComboBox
            // 
            this.EmployeeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.EmployeeComboBox.Location = new System.Drawing.Point(12, 300);
            this.EmployeeComboBox.Name = "EmployeeComboBox";
            this.EmployeeComboBox.Size = new System.Drawing.Size(185, 21);
            this.EmployeeComboBox.TabIndex = 1;
            this.EmployeeComboBox.Visible = false;
            // 
            // ConfirmButton
            // 
            this.ConfirmButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.ConfirmButton.FlatAppearance.BorderSize = 0;
            this.ConfirmButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.ConfirmButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.ConfirmButton.ForeColor = System.Drawing.Color.White;
            this.ConfirmButton.Location = new System.Drawing.Point(203, 290);
            this.ConfirmButton.Name = "ConfirmButton";
            this.ConfirmButton.Size = new System.Drawing.Size(145, 42);
            this.ConfirmButton.TabIndex = 2;
            this.ConfirmButton.Text = "Confirm";
            this.ConfirmButton.UseVisualStyleBackColor = false;
            this.ConfirmButton.Visible = false;
            this.ConfirmButton.Click += new System.EventHandler(this.ConfirmButton_Click);
            // 
            // CloseTimer
            // 
            this.CloseTimer.Interval = 1500;
            this.CloseTimer.Tick += new System.EventHandler(this.CloseTimer_Tick);
            // 
            // Capture
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(360, 344);
            this.Controls.Add(this.HeaderPanel);
            this.Controls.Add(this.FingerPictureBox);
            this.Controls.Add(this.MessageLabel);
            this.Controls.Add(this.EmployeeComboBox);
            this.Controls.Add(this.ConfirmButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Capture";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Clock In / Out";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Capture_FormClosing);
            this.Load += new System.EventHandler(this.Capture_Load);
            this.HeaderPanel.ResumeLayout(false);
            this.HeaderPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.FingerPictureBox)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
