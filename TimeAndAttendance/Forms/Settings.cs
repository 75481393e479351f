/*
 * Edits the venue ID and the Lordalia API URL. The constructor loads the values through
 * SettingsController and shows them. Save validates both fields, writes them back, resets the
 * cached API URL and closes. The caller reads _VENUEID and _URL after the dialog closes.
 */
using System;
using System.Windows.Forms;
using TimeAndAttendance.Classes;

namespace TimeAndAttendance.Forms
{
    /// <summary>
    /// The venue ID and the Lordalia API URL, kept in Settings.json. Closing without Save leaves the
    /// stored values in _VENUEID and _URL.
    /// </summary>
    public class Settings : Form
    {
        #region variables
        /// <summary>
        /// These public fields are read by whoever opened the dialog once it has closed.
        /// </summary>
        public int _VENUEID;
        public string _URL;
        #endregion
        #region Settings
        public Settings()
        {
            InitializeComponent();
            var settings = SettingsController.ReadFromJsonFile();
            _VENUEID = settings.VenueID;
            _URL = settings.URL;
            // A stored venue ID of zero or less is shown as an empty box.
            VenueIDTextBox.Text = _VENUEID > 0 ? _VENUEID.ToString() : "";
            URLTextBox.Text = _URL;
        }
        #endregion

        #region Buttons
        /// <summary>
        /// Takes a venue ID above zero and a URL that is not empty; otherwise it says what is wrong
        /// and stays open.
        /// </summary>
        private void SaveButton_Click(object sender, EventArgs e)
        {
            int venueID;
            // The text is trimmed, so " 42 " parses to 42. "abc", "0" and "-3" all fail and keep
            // the dialog open.
            if (!int.TryParse(VenueIDTextBox.Text.Trim(), out venueID) || venueID <= 0)
            {
                MessageLabel.Text = "The Venue ID must be a whole number above zero";
                return;
            }

            // A box holding only spaces counts as empty.
            if (string.IsNullOrWhiteSpace(URLTextBox.Text))
            {
                MessageLabel.Text = "The Lordalia API URL cannot be empty";
                return;
            }

            // The fields change only after both checks pass, so a rejected save leaves the stored
            // values in place.
            _VENUEID = venueID;
            _URL = URLTextBox.Text.Trim();
            // A new SettingsController instance carries the two values to the file.
            SettingsController.WriteToJsonFile(new SettingsController()
            {
                VenueID = _VENUEID,
                URL = _URL
            });
            // The next request reads the new URL from Settings.json.
            CommunicationWrapper.resetAPIUrl();
            Close();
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
        private System.Windows.Forms.Label VenueIDLabel;
        private System.Windows.Forms.TextBox VenueIDTextBox;
        private System.Windows.Forms.Label URLLabel;
        private System.Windows.Forms.TextBox URLTextBox;
        private System.Windows.Forms.Label MessageLabel;
        private System.Windows.Forms.Button SaveButton;

        /// <summary>
        /// AcceptButton below is set to SaveButton, so pressing Enter runs the same validation.
        /// </summary>
        private void InitializeComponent()
        {
            this.HeaderPanel = new System.Windows.Forms.Panel();
            this.TitleLabel = new System.Windows.Forms.Label();
            this.VenueIDLabel = new System.Windows.Forms.Label();
            this.VenueIDTextBox = new System.Windows.Forms.TextBox();
            this.URLLabel = new System.Windows.Forms.Label();
            this.URLTextBox = new System.Windows.Forms.TextBox();
            this.MessageLabel = new System.Windows.Forms.Label();
            this.SaveButton = new System.Windows.Forms.Button();
            this.HeaderPanel.SuspendLayout();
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
            this.TitleLabel.Text = "Settings";
            // 
            // VenueIDLabel
            // 
            this.VenueIDLabel.AutoSize = true;
            this.VenueIDLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.VenueIDLabel.Location = new System.Drawing.Point(12, 62);
            this.VenueIDLabel.Name = "VenueIDLabel";
            this.VenueIDLabel.Text = "Venue ID";
            // 
            // VenueIDTextBox
            // 
            this.VenueIDTextBox.Location = new System.Drawing.Point(12, 82);
            this.VenueIDTextBox.Name = "VenueIDTextBox";
            this.VenueIDTextBox.Size = new System.Drawing.Size(336, 20);
            this.VenueIDTextBox.TabIndex = 1;
            // 
            // URLLabel
            // 
            this.URLLabel.AutoSize = true;
            this.URLLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.URLLabel.Location = new System.Drawing.Point(12, 112);
            this.URLLabel.Name = "URLLabel";
            this.URLLabel.Text = "Lordalia API URL";
            // 
            // URLTextBox
            // 
            this.URLTextBox.Location = new System.Drawing.Point(12, 132);
            this.URLTextBox.Name = "URLTextBox";
            this.URLTextBox.Size = new System.Drawing.Size(336, 20);
            this.URLTextBox.TabIndex = 2;
            // 
            // MessageLabel
            // 
            this.MessageLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.MessageLabel.ForeColor = System.Drawing.Color.Crimson;
            this.MessageLabel.Location = new System.Drawing.Point(12, 162);
            this.MessageLabel.Name = "MessageLabel";
            this.MessageLabel.Size = new System.Drawing.Size(336, 36);
            // 
            // SaveButton
            // 
            this.SaveButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.SaveButton.FlatAppearance.BorderSize = 0;
            this.SaveButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.SaveButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.SaveButton.ForeColor = System.Drawing.Color.White;
            this.SaveButton.Location = new System.Drawing.Point(203, 204);
            this.SaveButton.Name = "SaveButton";
            this.SaveButton.Size = new System.Drawing.Size(145, 42);
            this.SaveButton.TabIndex = 3;
            this.SaveButton.Text = "Save";
            this.SaveButton.UseVisualStyleBackColor = false;
            this.SaveButton.Click += new System.EventHandler(this.SaveButton_Click);
            // 
            // Settings
            // 
            this.AcceptButton = this.SaveButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(360, 258);
            this.Controls.Add(this.HeaderPanel);
            this.Controls.Add(this.VenueIDLabel);
            this.Controls.Add(this.VenueIDTextBox);
            this.Controls.Add(this.URLLabel);
            this.Controls.Add(this.URLTextBox);
            this.Controls.Add(this.MessageLabel);
            this.Controls.Add(this.SaveButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Settings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Time and Attendance Settings";
            this.HeaderPanel.ResumeLayout(false);
            this.HeaderPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
