// The Help button's About box: the add-in's name and version, closed by OK (Enter or Esc).
using System.Drawing;
using System.Windows.Forms;

namespace RestExcelAddIn
{
    public partial class AboutForm : Form
    {
        private readonly Label lblName;
        private readonly Label lblVersion;
        private readonly Button btnOk;

        public AboutForm()
        {
            Config.SetCurrentUICulture();
            // Layout is held while the controls are made and added; ResumeLayout(false) and then
            // PerformLayout lay them all out in one pass at the end.
            SuspendLayout();

            lblName = new Label
            {
                AutoSize = true,
                Location = new Point(12, 15),
                Font = new Font(Font, FontStyle.Bold),
                Text = "REST Excel add-in",
                TabIndex = 1
            };
            lblVersion = new Label
            {
                AutoSize = true,
                Location = new Point(12, 40),
                Text = "Version " + Config.Version,
                TabIndex = 2
            };
            btnOk = new Button
            {
                DialogResult = DialogResult.OK,
                Location = new Point(333, 73),
                Size = new Size(75, 25),
                Text = "OK",
                TabIndex = 0,
                UseVisualStyleBackColor = true
            };

            AcceptButton = btnOk;
            CancelButton = btnOk;
            // The positions and sizes here are in pixels for a 6x13 font; with AutoScaleMode.Font
            // they scale to the real font, so an 8x16 font multiplies x by 8/6 and y by 16/13.
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            // OK ends at 333 + 75 = 408 across and 73 + 25 = 98 down, leaving 12 pixels to the
            // right and bottom edges, matching the labels' 12-pixel left margin.
            ClientSize = new Size(420, 110);
            Controls.Add(lblName);
            Controls.Add(lblVersion);
            Controls.Add(btnOk);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AboutForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "About";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
