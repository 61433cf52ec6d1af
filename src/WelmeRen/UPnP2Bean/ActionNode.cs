namespace WelmeRen.UPnP2Bean
{
    /// <summary>
    /// Wraps an OpenSource.UPnP.UPnPAction for display in a TreeView, with checkable feature.
    /// </summary>
    public class ActionNode : UPnPNode
    {
        /// <summary>
        /// Constructs an ActionNode based on a given action.
        /// </summary>
        /// <param name="action">The action to be represented by the node.</param>
        public ActionNode(OpenSource.UPnP.UPnPAction action)
        {
            this.Text = action.ToString();
            this.ImageIndex = this.SelectedImageIndex = 3;
            this.pane = new ActionPane(action);
            // Tag keeps the UPnPAction so it can be taken back from the selected node.
            this.Tag = action;
            // Actions start checked, whereas a DeviceNode starts unchecked.
            this.Checked = true;
        }
    }
}
