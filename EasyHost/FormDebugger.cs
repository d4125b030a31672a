/*
 * A small fixed window with serial, port and number fields; its Call button passes those values,
 * stamped with the current time, to FormMain.NewCallOccured, the same call a device call reaches.
 * BundleMe must be given the target form first, and until then, or while the port field is empty,
 * a click does nothing. Each control gets a Name so it can be found through Controls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace EasyHost
{
    // -------------------------------------------------------
    // Debug window: raises test calls on the bundled FormMain as a device would
    // -------------------------------------------------------
    public class FormDebugger : Form
    {
        private FormMain MainForm;

        private TextBox txtSerial = new TextBox();
        private TextBox txtPort = new TextBox();
        private TextBox txtNumber = new TextBox();
        private Button btnCall = new Button();

        public FormDebugger()
        {
            Text = "Easy Host Debugger";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ClientSize = new Size(260, 130);
            StartPosition = FormStartPosition.Manual;

            // Each row sits 30 pixels below the last, and its label sits 3 pixels lower to line up
            // with the text box.
            Add_Field("Device Serial", txtSerial, "txtSerial", 10, "C2V10001");
            Add_Field("Port", txtPort, "txtPort", 40, "1");
            Add_Field("Number", txtNumber, "txtNumber", 70, "");

            btnCall.Name = "btnCall";
            btnCall.Text = "Call";
            btnCall.SetBounds(100, 98, 150, 24);
            btnCall.Click += new EventHandler(btnCall_Click);
            Controls.Add(btnCall);
        }

        public void BundleMe(FormMain theMainForm)
        {
            MainForm = theMainForm;
        }

        private void Add_Field(string caption, TextBox field, string name, int top, string text)
        {
            Label lbl = new Label();
            lbl.Text = caption;
            lbl.SetBounds(10, top + 3, 90, 20);
            field.Name = name;
            field.Text = text;
            field.SetBounds(100, top, 150, 20);
            Controls.Add(lbl);
            Controls.Add(field);
        }

        private void btnCall_Click(object sender, EventArgs e)
        {
            // The port field must hold at least one character, since its first one is read below.
            if (MainForm == null || txtPort.Text.Length == 0) return;

            DateTime now = DateTime.Now;
            // Only the first character of the port field is sent, so "12" becomes port '1'; the
            // DTMF string is always empty.
            MainForm.NewCallOccured(txtSerial.Text, txtPort.Text[0], now.ToString("yyyy"), now.ToString("MM"), now.ToString("dd"),
                                    now.ToString("HH"), now.ToString("mm"), txtNumber.Text, "");
        }
    }
}
