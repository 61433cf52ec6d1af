/*
 * User control that shows a UPnP action's name in a disabled text box and one list entry per
 * argument. The action constructor runs the parameterless one first, so the child controls exist
 * before they are filled.
 */
using System;

namespace WelmeRen.UPnP2Bean
{
    /// <summary>
    /// Displays the name and the arguments of a UPnP action.
    /// </summary>
    public class ActionPane : System.Windows.Forms.UserControl
    {
        #region Design-time Variables

        private System.Windows.Forms.Label argumentsLabel;

        private System.Windows.Forms.TextBox actionNameTextBox;

        private System.Windows.Forms.ListBox argumentsLB;

        private System.Windows.Forms.Label actionNameLabel;
        #endregion

        #region Constructors

        /// <summary>
        /// Constructs an empty action pane.
        /// </summary>
        public ActionPane()
        {
            // Required for Windows.Forms Class Composition Designer support
            this.InitializeComponent();
            // Places the pane at a fixed offset of 8,16 inside whatever container hosts it.
            this.Location = new System.Drawing.Point(8, 16);
        }

        /// <summary>
        /// Constructs an ActionPane based on OpenSource.UPnP.UPnPAction class.
        /// </summary>
        /// <param name="action">The action to render in the pane.</param>
        public ActionPane(OpenSource.UPnP.UPnPAction action)
            : this()
        {
            this.actionNameTextBox.Text = action.Name;
            foreach (OpenSource.UPnP.UPnPArgument uParameter in action.Arguments)
            {
                // Each entry shows the argument's direction in angle brackets, then the .NET type
                // of its related state variable and its name, all in square brackets.
                this.argumentsLB.Items.Add("[<" + uParameter.Direction + "> " +
                    uParameter.RelatedStateVar.GetNetType().ToString() + " " +
                    uParameter.Name + "]");
            }
        }

        #endregion

        #region Designer generated code

        /// <summary>
        /// This method is required by the Windows.Forms Class Composition Designer support.
        /// It contains the entire design-time code.
        /// </summary>
        private void InitializeComponent()
        {
            this.actionNameLabel = new System.Windows.Forms.Label();
            this.argumentsLB = new System.Windows.Forms.ListBox();
            this.actionNameTextBox = new System.Windows.Forms.TextBox();
            this.argumentsLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();

            // actionNameLabel
            this.actionNameLabel.Location = new System.Drawing.Point(0, 0);
            this.actionNameLabel.Name = "actionNameLabel";
            this.actionNameLabel.Size = new System.Drawing.Size(176, 16);
            this.actionNameLabel.TabIndex = 1;
            this.actionNameLabel.Text = "Action Name";

            // argumentsLB
            this.argumentsLB.Location = new System.Drawing.Point(0, 56);
            this.argumentsLB.Name = "argumentsLB";
            this.argumentsLB.Size = new System.Drawing.Size(384, 121);
            this.argumentsLB.TabIndex = 5;

            // actionNameTextBox
            this.actionNameTextBox.Enabled = false;
            this.actionNameTextBox.Location = new System.Drawing.Point(0, 16);
            this.actionNameTextBox.Name = "actionNameTextBox";
            this.actionNameTextBox.Size = new System.Drawing.Size(384, 20);
            this.actionNameTextBox.TabIndex = 0;
            this.actionNameTextBox.Text = "";

            // argumentsLabel
            this.argumentsLabel.Location = new System.Drawing.Point(0, 40);
            this.argumentsLabel.Name = "argumentsLabel";
            this.argumentsLabel.Size = new System.Drawing.Size(176, 16);
            this.argumentsLabel.TabIndex = 3;
            this.argumentsLabel.Text = "Arguments";

            // Add all controls
            this.Controls.Add(this.argumentsLB);
            this.Controls.Add(this.argumentsLabel);
            this.Controls.Add(this.actionNameLabel);
            this.Controls.Add(this.actionNameTextBox);
            this.Name = "ActionPane";
            this.Size = new System.Drawing.Size(392, 184);
            this.ResumeLayout(false);
            return;
        }

        #endregion

    }
}
